/*
 * Code-behind that binds the page to a CadastroUsuarioViewModel: setting the view model through
 * the typed property or the untyped IViewFor property stores it, raises change notifications and
 * makes it the BindingContext. The constructor applies styling and navigation settings taken from
 * application resources.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroUsuarioPage : ContentPage, IViewFor<CadastroUsuarioViewModel>
    {
        private CadastroUsuarioViewModel _vm;
        public CadastroUsuarioViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Equal assignments return early, so no notifications fire and the BindingContext
                // is not reset.
                if (Equals(_vm, value))
                    return;

                _vm = value;
                // nameof gives just "ViewModel", so this call and the next raise the same property
                // name.
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                OnPropertyChanged();
                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (Equals(ViewModel, value))
                    return;

                // Going through the typed setter keeps storage, notification and BindingContext in
                // one place; a value of another type throws InvalidCastException.
                ViewModel = (CadastroUsuarioViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }

        public CadastroUsuarioPage()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            // The resource lookups below throw if a key is missing, and the casts throw if the
            // stored value has another type.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(On<iOS>(), LargeTitleDisplayMode.Never);
            NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
            // stackFormulario is created by InitializeComponent, so this line must stay after it.
            stackFormulario.Padding = (Thickness)Xamarin.Forms.Application.Current.Resources["MediumPadding"];
        }
    }
}
