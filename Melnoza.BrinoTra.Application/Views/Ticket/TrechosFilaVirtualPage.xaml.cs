/*
 * Xamarin.Forms page that holds a TrechosFilaVirtualViewModel, exposed both typed and through the
 * untyped IViewFor property, and uses it as the binding context. On first appearance it starts the
 * view model's initialization in the background.
 */
namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    using Melnoza.BrinoTra.Application.ViewModel.Ticket;
    using Melnoza.BrinoTra.Infra.Application.Navigation;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrechosFilaVirtualPage : ContentPage, IViewFor<TrechosFilaVirtualViewModel>, IViewFor
    {
        public TrechosFilaVirtualViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same view model skips the notifications and the rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // Notifies under the explicit interface property's full name too.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }

        public TrechosFilaVirtualPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears; the flag lives on the view model.
            if (!ViewModel.PageDidLoaded)
            {
                // Inicializar is not awaited, so the flag is set before it finishes.
                Task.Run(() => { return ViewModel.Inicializar(); });
                ViewModel.PageDidLoaded = true;
            }
        }

        private TrechosFilaVirtualViewModel _vm;
        object Infra.Application.Navigation.IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }
                // Goes through the typed setter so the binding and notifications happen; a value
                // of another type throws InvalidCastException.
                ViewModel = (TrechosFilaVirtualViewModel)value;
                OnPropertyChanged();
            }
        }
    }
}
