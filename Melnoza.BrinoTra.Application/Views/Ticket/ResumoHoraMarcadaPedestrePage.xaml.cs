/*
 * Binds the page to its view model through the IViewFor contract and starts the view model's
 * one-time setup when the page first appears. Both the typed and untyped ViewModel properties end
 * in the typed setter, which sets BindingContext.
 */
using System;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResumoHoraMarcadaPedestrePage : ContentPage, IViewFor<ResumoHoraMarcadaPedestreViewModel>
    {
        private ResumoHoraMarcadaPedestreViewModel _vm;
        public ResumoHoraMarcadaPedestreViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Assigning the same instance again returns early, so no change events fire and
                // BindingContext is left as is.
                if (object.Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(this.ViewModel));
                this.BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (object.Equals(this.ViewModel, value))
                {
                    return;
                }
                // A value of another type makes this cast throw InvalidCastException.
                this.ViewModel = (ResumoHoraMarcadaPedestreViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public ResumoHoraMarcadaPedestrePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. The flag is set right after
            // Inicializar starts on the thread pool, without waiting, so later appearances skip it
            // even while it runs.
            if (!this.ViewModel.PageDidLoaded)
            {
                var uiTask = Task.Run(() => this.ViewModel.Inicializar());
                this.ViewModel.PageDidLoaded = true;
            }
        }
    }
}
