/*
 * Xamarin.Forms page whose typed and untyped view-model setters both store one
 * InicioTicketViewModel, raise change notifications, and make it the BindingContext for the XAML
 * bindings.
 */
namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    using Melnoza.BrinoTra.Application.ViewModel.Inicio;
    using Melnoza.BrinoTra.Infra.Application.Navigation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InicioTicketPage : ContentPage, IViewFor<InicioTicketViewModel>
    {
        private InicioTicketViewModel _vm;
        public InicioTicketViewModel ViewModel
        {
            get => _vm;
            set
            {
                // An equal value returns early, so there is no repeated notification or rebinding.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                // The parameterless call takes the caller's member name.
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
                    return;

                // A non-null value of another type makes this cast throw.
                ViewModel = (InicioTicketViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }

        public InicioTicketPage()
        {
            InitializeComponent();
        }
    }
}
