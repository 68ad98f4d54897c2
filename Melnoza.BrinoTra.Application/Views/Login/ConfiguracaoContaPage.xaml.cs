/*
 * Code-behind that binds the page to a ConfiguracaoContaViewModel: either ViewModel property
 * stores the instance, raises notifications and sets the BindingContext. The constructor sets the
 * status bar colour, always-large iOS titles and the back-button text.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfiguracaoContaPage : ContentPage, IViewFor<ConfiguracaoContaViewModel>
    {
        private ConfiguracaoContaViewModel _vm;
        public ConfiguracaoContaViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(_vm, value))
                    return;

                _vm = value;
                // This raises the interface property's fully qualified name, unlike the bare
                // "ViewModel" raised next.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                // Comparing against the typed property makes an equal value a no-op before the
                // cast is tried.
                if (Equals(ViewModel, value))
                    return;

                // A value of another type throws InvalidCastException here.
                ViewModel = (ConfiguracaoContaViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

		public ConfiguracaoContaPage ()
		{
			InitializeComponent ();
            // This needs an IDevice registration in the container and a Color stored under
            // "Primary".
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<iOS>(), LargeTitleDisplayMode.Always);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }
	}
}
