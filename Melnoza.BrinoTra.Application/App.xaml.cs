/*
 * Starts the Xamarin.Forms app: the setup constructor builds the Autofac container into the static
 * IoCContainer.Container, resolves the navigation service and lets the resolved registrar map
 * views onto it, derives client and environment from the build string into
 * GlobalResources.Current, and then shows a page for a new LocalidadeViewModel. The order matters
 * because each later step resolves from that container, and ShowMainPage needs the views already
 * registered. The parameterless constructor runs none of these steps, so NavigationService stays
 * null there.
 */
using Autofac;
using Autofac.Core;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Localidade;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application
{
    public partial class App : Xamarin.Forms.Application
    {
        private INavigationService _navigationService;

        public INavigationService NavigationService
        {
            get { return _navigationService; }
            private set
            {
                // Skips the assignment and PropertyChanged when the same instance is set again.
                if (object.Equals(_navigationService, value))
                    return;

                _navigationService = value;
                OnPropertyChanged(nameof(NavigationService));
            }
        }

        public static bool GoogleSinging { get; internal set; }

        public static bool FacebookSinging { get; internal set; }

        public App()
        {
        }

        public App(IoCSetup setup)
        {
            this.InitializeComponent();

            this.InitializeIoC(setup);

            this.InitializeNavigationService();

            this.LoadAppVersion();

            this.ShowMainPage();
        }

        public void ShowMainPage()
        {
            var mainPage = this.NavigationService.GetPage(new LocalidadeViewModel());
            this.NavigationService.SetMainPage(mainPage);
        }

        private void InitializeIoC(IoCSetup setup)
        {
            // Must run first, because the following steps all resolve from this static container.
            IoCContainer.Container = setup.CreateContainer();
        }

        private void InitializeNavigationService()
        {
            this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();

            IRegisterNavigationServiceViews registerNavigationServiceViews = IoCContainer.Container.Resolve<IRegisterNavigationServiceViews>();
            // Registers the views on the same instance held by NavigationService, so that GetPage
            // in ShowMainPage can find a page for LocalidadeViewModel.
            registerNavigationServiceViews.RegisterViews(this.NavigationService);
        }

        private void LoadAppVersion()
        {
            IAppVersion appVersion = IoCContainer.Container.Resolve<IAppVersion>();
            var version = appVersion.GetAppVersion();
            var build = appVersion.GetBuild();
            GlobalResources.Current.AppVersion = $"{version}.{build}";

            var buildSplited = build.Split('.');
            // The client number is the second-to-last dot-separated part of build. For example,
            // "7.1.3" splits into [7, 1, 3], index Length-2 is 1, and "1" selects Barcas. A build
            // with no dot gives index -1, and a non-numeric part fails in Convert.ToInt32; both
            // throw.
            var app = Convert.ToInt32(buildSplited[buildSplited.Length - 2]);
            switch (app)
            {
                case 1:
                    GlobalResources.Current.AppClient = AppClientEnum.Barcas;
                    break;
                case 2: GlobalResources.Current.AppClient = AppClientEnum.RecadastramentoEstudantil; ; break;
                // Every other number, including 0, selects Onibus.
                default:
                    GlobalResources.Current.AppClient = AppClientEnum.Onibus;
                    break;
            }

            // Compares Codigo as a text suffix of the whole build, not as a dot-separated part.
            // The checks run in order and the first match wins; if none match, AppEnviroment keeps
            // its earlier value.
            if (build.EndsWith(AppEnviromentEnum.DevExterno.Codigo.ToString()))
            {
                GlobalResources.Current.AppEnviroment = AppEnviromentEnum.DevExterno;
            }
            else if (build.EndsWith(AppEnviromentEnum.HomolExterno.Codigo.ToString()))
            {
                GlobalResources.Current.AppEnviroment = AppEnviromentEnum.HomolExterno;
            }
            else if (build.EndsWith(AppEnviromentEnum.ProdExterno.Codigo.ToString()))
            {
                GlobalResources.Current.AppEnviroment = AppEnviromentEnum.ProdExterno;
            }
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
