/*
 * Code-behind for a search page bound to PedidosUsuarioViewModel. Assigning the view model through
 * either property raises change notifications and makes it the binding context. The constructor
 * sets the status bar colour, iOS large titles and the back button title from app resources. The
 * first appearance starts the view model's initialization in the background; back on the root page
 * minimizes the app, and clearing the search box re-runs the filter.
 */
using Autofac;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.IoC;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidosUsuarioPage : Melnoza.BrinoTra.Infra.Application.Controls.SearchPage, IViewFor<PedidosUsuarioViewModel>
    {
        PedidosUsuarioViewModel _vm;
        public PedidosUsuarioViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance skips the notifications and the rebinding.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // Notifies under the explicit interface member's full name too, so listeners bound
                // to either name update.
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
                // Throws InvalidCastException for any non-null value of another type.
                ViewModel = (PedidosUsuarioViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        public PedidosUsuarioPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color) Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set right after the task starts, not when it ends, so re-appearing
            // mid-load starts no second run. ViewModel must be assigned before the page appears.
            if (!this.ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // A null anywhere in the chain compares unequal to 1 and falls back to default
            // handling.
            if (this.ViewModel?.NavigationService?.NavigationStack?.Count == 1)
            {
                this.ViewModel.MinimizeApp();
                return true;
            }
            return base.OnBackButtonPressed();
        }
        void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only emptied text triggers the filter here.
            if (string.IsNullOrEmpty(e.NewTextValue))
                this.ViewModel?.FiltroCommand?.Execute("");
        }
    }
}
