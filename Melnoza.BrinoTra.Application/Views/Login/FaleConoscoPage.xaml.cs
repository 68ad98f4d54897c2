/*
 * Xamarin.Forms page bound to a FaleConoscoViewModel. Assigning the view model, typed or through
 * IViewFor, stores it, raises change notifications and makes it the BindingContext. On first
 * appearance it starts the view model's initialization in the background.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaleConoscoPage : ContentPage, IViewFor<FaleConoscoViewModel>
    {
        FaleConoscoViewModel _vm;
        public FaleConoscoViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Reassigning the same instance returns early, so no notifications fire and
                // bindings are not reset.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => this._vm;
            set
            {
                if (Equals(this.ViewModel, value))
                {
                    return;
                }

                // A value that is not a FaleConoscoViewModel throws InvalidCastException; null
                // passes the cast.
                this.ViewModel = (FaleConoscoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public FaleConoscoPage()
        {
            InitializeComponent();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel must be assigned before the page appears.
            if (!ViewModel.PageDidLoaded)
            {
                // Inicializar runs on a thread-pool task without being awaited. The flag is set
                // right away, so later appearances skip initialization even if it is still running
                // or has failed.
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }
}
