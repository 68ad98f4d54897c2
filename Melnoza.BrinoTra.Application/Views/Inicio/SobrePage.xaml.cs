/*
 * Page code-behind that loads its XAML and stores one SobreViewModel, reached through typed and
 * untyped IViewFor properties and used as the BindingContext.
 */
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SobrePage : ContentPage, IViewFor<SobreViewModel>
    {
        public SobrePage()
        {
            InitializeComponent();
        }

        private SobreViewModel _vm;
        public SobreViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning an equal value returns early, so no change notifications or rebinding
                // fire.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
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

                // The cast throws for a value that is not a SobreViewModel, and the typed setter
                // raises both notifications and sets BindingContext.
                ViewModel = (SobreViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }
    }
}
