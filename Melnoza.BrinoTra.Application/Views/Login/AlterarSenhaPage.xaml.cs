/*
 * Code-behind for a Xamarin.Forms page bound to an AlterarSenhaViewModel. Setting ViewModel,
 * directly or through IViewFor, raises change notifications and makes the view model the
 * BindingContext. The constructor styles the status bar and navigation header from application
 * resources. OnAppearing starts the view model's initialization the first time the page appears.
 */
namespace Melnoza.BrinoTra.Application.Views.Login
{
    using System.Threading.Tasks;
    using Autofac;
    using Melnoza.BrinoTra.Application.ViewModel.Login;
    using Melnoza.BrinoTra.Application.IoC;
    using Melnoza.BrinoTra.Infra.Application.Navigation;
    using Melnoza.BrinoTra.Infra.Platform.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.PlatformConfiguration;
    using Application = Xamarin.Forms.Application;
    using NavigationPage = Xamarin.Forms.NavigationPage;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlterarSenhaPage : ContentPage, IViewFor<AlterarSenhaViewModel>
    {
        #region ViewModel

        AlterarSenhaViewModel _vm;

        public AlterarSenhaViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Returning early on an equal value avoids duplicate notifications and rebinding.
                if (Equals(_vm, value)) return;
                _vm = value;
                // Raises the change under the explicit interface name and the public name, so
                // observers of either property see it.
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
                if (Equals(ViewModel, value)) return;
                // Assigning an object of another type throws InvalidCastException here.
                ViewModel = (AlterarSenhaViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        #endregion
        
        public AlterarSenhaPage()
        {
            InitializeComponent();

            // The "Primary" resource must hold a Color, or the cast throws.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Application.Current.Resources["Primary"]);

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag lives on the view model, so reappearing does not run initialization again;
            // ViewModel must already be set.
            if (ViewModel.PageDidLoaded)
                return;

            // Inicializar runs on the thread pool without being awaited, so the flag below is set
            // before initialization finishes.
            Task.Run(() =>
            {
                return ViewModel.Inicializar();
            });

            ViewModel.PageDidLoaded = true;
        }
    }
}
