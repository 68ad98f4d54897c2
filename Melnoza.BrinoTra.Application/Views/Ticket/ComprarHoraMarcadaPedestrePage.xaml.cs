/*
 * Xamarin.Forms page that keeps its view model in one field, exposes it through a typed property
 * and the untyped IViewFor.ViewModel, and makes it the BindingContext. On first appearance it
 * starts the view model's initialization on a background task.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarHoraMarcadaPedestrePage : ContentPage, IViewFor<ComprarHoraMarcadaPedestreViewModel>
    {
        ComprarHoraMarcadaPedestreViewModel _vm;
        public ComprarHoraMarcadaPedestreViewModel ViewModel
        {
            get => _vm;
            set
            {
                // An equal value returns early, so no change notice fires and BindingContext is
                // not reset.
                if (object.Equals(_vm, value))
                    return;
                _vm = value;
                // Notifies under the interface property's full name, then, by caller name, under
                // "ViewModel".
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
                if (object.Equals(ViewModel, value))
                    return;

                // Goes through the typed setter so that BindingContext is updated; a value of
                // another type throws InvalidCastException.
                ViewModel = (ComprarHoraMarcadaPedestreViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ComprarHoraMarcadaPedestrePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must already be set here. Inicializar runs off the UI thread without being
            // awaited, and the flag is set at once, so appearing again does not start it again.
            if (!this.ViewModel.PageDidLoaded)
            {
                System.Threading.Tasks.Task.Run(() => this.ViewModel.Inicializar());
                this.ViewModel.PageDidLoaded = true;
            }         
        }
    }
}
