/*
 * Popup page that shows a RedirecionamentoSiteViewModel and uses it as its binding context. On
 * construction it sets the status bar colour and navigation styling from app resources. The first
 * time it appears with a given view model, it starts that view model's initialization in the
 * background.
 */
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Melnoza.BrinoTra.Application.Views.Estudantil
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSite : PopupPage, IViewFor<RedirecionamentoSiteViewModel>
    {
        RedirecionamentoSiteViewModel _vm;
        public RedirecionamentoSiteViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skipping an identical assignment avoids raising change notifications and
                // resetting BindingContext again.
                if (Equals(_vm, value))
                    return;

                _vm = value;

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
                if (Equals(ViewModel, value))
                    return;

                // A value of any other type throws InvalidCastException here.
                ViewModel = (RedirecionamentoSiteViewModel)value;

                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        public PopUpSite()
        {
            InitializeComponent();

            // The IoC container must already be built before this page is constructed.
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // ViewModel must be assigned before the page appears. The flag lives on the view
            // model, so initialization runs once per view model even if the popup is shown again.
            if (!ViewModel.PageDidLoaded)
            {
                // The task is not awaited, so the flag below is set before Inicializar finishes.
                _ = Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

    }
}
