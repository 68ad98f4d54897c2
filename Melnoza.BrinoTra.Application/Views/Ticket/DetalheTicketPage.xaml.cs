/*
 * Ticket detail page bound to a DetalheTicketViewModel. The ViewModel setter replaces the model,
 * raises both property-change names and resets BindingContext, and the untyped IViewFor setter
 * casts the value and delegates to it. The constructor installs the code-built row template on
 * listaItens, and OnAppearing starts Inicializar in the background once per model.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalheTicketPage : ContentPage, IViewFor<DetalheTicketViewModel>
    {
        DetalheTicketViewModel _vm;
        public DetalheTicketViewModel ViewModel
        {
            get => _vm;
            set
            {
                // For the same model, nothing is raised or rebound.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));

                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                ViewModel = (DetalheTicketViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public DetalheTicketPage()
        {
            InitializeComponent();
            listaItens.ItemTemplate = CreateItemTemplate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag below is set before Inicializar completes
                // and reappearing during loading does not start it again. ViewModel must be
                // non-null here.
                Task.Run(() =>
                {
                    return ViewModel.Inicializar();
                });

                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
