/*
 * Login screen that uses a LoginViewModel as its binding context, colors the status bar from the
 * app's "Primary" resource and hides the navigation bar. On its first appearance it starts the
 * view model's initialization, the back button minimizes the app, and a focus event loads
 * locations.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IViewFor<LoginViewModel>
    {
        private LoginViewModel _vm;
        public LoginViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skipping an equal value avoids repeated change notifications and rebinding.
                if (Equals(_vm, value)) return;

                _vm = value;
                // Notifies under the interface property's full name too, so listeners on either
                // name see the change.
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
                if (Equals(this.ViewModel, value)) return;

                // A value that is not a LoginViewModel throws InvalidCastException here.
                this.ViewModel = (LoginViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public LoginPage()
        {
            InitializeComponent();

            var device = IoCContainer.Container.Resolve<IDevice>();
            device.SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be set before the page appears, or this throws.
            if (!ViewModel.PageDidLoaded)
            {
                // Not awaited, so the flag is set while initialization may still be running.
                Task.Run(() => ViewModel.Inicializar());

                ViewModel.PageDidLoaded = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.MinimizeApp();
            // Returning true suppresses the default back navigation.
            return true;
        }

        async void BuscarLocalidades(object sender, FocusEventArgs e)
        {
            var theBindingContext = this.BindingContext as LoginViewModel;
            if (theBindingContext != null)
            {
                await theBindingContext.CarregarLocalidadesLogin();
            }
        }
    }
}
