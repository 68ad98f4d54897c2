/*
 * Popup page for adding a card, bound to its view model. Assigning the view model through either
 * the typed or the interface property stores it, raises change notifications and makes it the
 * binding context. Pressing back clears the entered card fields before default handling.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdicionarCartaoPage : PopupPage, IViewFor<AdicionarCartaoViewModel>
    {
        private AdicionarCartaoViewModel _vm;
        public AdicionarCartaoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance raises no notifications and does not rebind.
                if (Equals(_vm, value))
                {
                    return;
                }

                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();

                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }
                // Goes through the typed setter so the binding context stays in sync; a value of
                // another type throws InvalidCastException.
                ViewModel = (AdicionarCartaoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public AdicionarCartaoPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Expects ViewModel to be assigned by then, or this throws.
            ViewModel.NumeroSerieCartao = string.Empty;
            ViewModel.NomeCartao = string.Empty;
            return base.OnBackButtonPressed();
        }
    }
}
