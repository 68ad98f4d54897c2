/*
 * A popup page that displays a TermosBarcasViewModel. Setting the view model through either
 * property stores it, raises change notices and makes it the binding context; its first appearance
 * starts initialization in the background.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermosBarcasPage : PopupPage, IViewFor<TermosBarcasViewModel>
    {
        TermosBarcasViewModel _vm;
        public TermosBarcasViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Skipping equal values avoids repeat notifications and rebinding.
                if (Equals(_vm, value)) return;
                _vm = value;
                // Both the interface's full property name and the typed name are raised, so
                // listeners of either see the change.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel"); OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(ViewModel, value)) return;
                // A null value passes the cast and clears the view model.
                ViewModel = (TermosBarcasViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public TermosBarcasPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be set before appearing. The flag is set right after the task starts,
            // not when it finishes.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
