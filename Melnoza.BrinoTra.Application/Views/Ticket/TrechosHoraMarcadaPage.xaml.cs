/*
 * Xamarin.Forms page that holds its view model both typed and through the untyped IViewFor
 * interface, mirrors it into BindingContext, and starts the view model's initialization in the
 * background the first time the page appears.
 */
#region

using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Melnoza.BrinoTra.Application.Views.Ticket {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrechosHoraMarcadaPage : ContentPage, IViewFor<TrechosHoraMarcadaViewModel> {
        private TrechosHoraMarcadaViewModel _vm;
        
        public TrechosHoraMarcadaViewModel ViewModel {
            get { return _vm; }
            set {
                // Setting the same view model again skips the reassignment and the notifications.
                if (Equals(_vm, value)) {
                    return;
                }

                _vm = value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                
                BindingContext = _vm;
            }
        }
        
        object IViewFor.ViewModel {
            get { return _vm; }
            set {
                if (Equals(ViewModel, value)) {
                    return;
                }

                // A non-null value of another type throws InvalidCastException here; the typed
                // setter then updates BindingContext and raises both notifications.
                ViewModel = (TrechosHoraMarcadaViewModel) value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        
        public TrechosHoraMarcadaPage() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            
            // ViewModel must be set before the page appears. The flag limits Inicializar to the
            // first appearance.
            if (!ViewModel.PageDidLoaded) {
                // Inicializar runs on a pool thread without being awaited, so the flag is set
                // before it finishes.
                Task.Run(() => ViewModel.Inicializar());    
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
