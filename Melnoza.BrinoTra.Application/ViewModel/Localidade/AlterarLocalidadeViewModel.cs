/*
 * Loads the list of Praca entries from the server, decrypts their keys, and publishes the list in
 * GlobalResources.Current.Pracas. Once a Praca is chosen, it saves that choice to the app cache
 * and makes the login page the root. Inicializar runs the load under the busy flag and the loading
 * overlay. CarregarLocalidades does the request and sets HouveErro, and TentarNovamenteCommand
 * simply reruns Inicializar. LocalidadeCommand is the way out: it stores the id of
 * GlobalResources.Current.Praca and then swaps the main page. All four services come from the
 * shared IoC container in the constructor, so the container must be set up before this view model
 * is built.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Localidade
{
    public class AlterarLocalidadeViewModel : NavigationViewModel
    {

        #region Services/Properties

        private IDevice _deviceValue;
        private IDevice _device
        {
            get => _deviceValue;
            set
            {
                if (Equals(_deviceValue, value))
                    return;

                _deviceValue = value;
                OnPropertyChanged(nameof(_device));
            }
        }

        private IPracaServices _pracaServicesValue;
        private IPracaServices _pracaServices
        {
            get => _pracaServicesValue;
            set
            {
                if (Equals(_pracaServicesValue, value))
                    return;

                _pracaServicesValue = value;
                OnPropertyChanged(nameof(_pracaServices));
            }
        }

        private IAppServices _appServicesValue;
        private IAppServices _appServices
        {
            get => _appServicesValue;
            set
            {
                if (Equals(_appServicesValue, value))
                    return;

                _appServicesValue = value;
                OnPropertyChanged(nameof(_appServices));
            }
        }

        private bool _houveErro;
        public bool HouveErro
        {
            get => _houveErro;
            set
            {
                if (_houveErro == value)
                    return;

                _houveErro = value;
                OnPropertyChanged(nameof(HouveErro));
            }
        }

        /// <summary>
        /// Resolves the four services from the shared container. The loaders and commands below use
        /// these fields with no null checks.
        /// </summary>
        public AlterarLocalidadeViewModel()
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _pracaServices = IoCContainer.Container.Resolve<IPracaServices>();
            _appServices = IoCContainer.Container.Resolve<IAppServices>();
            _device = IoCContainer.Container.Resolve<IDevice>();
        }

        /// <summary>
        /// Returns at once while an earlier load still holds the busy flag, so repeated retry taps
        /// do not start parallel requests. Only AppException is handled here: the overlay and busy
        /// flag are cleared, and the connection warning is posted to the UI thread.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();
                ShowLoading("Buscando Localidades");
          
                // On failure CarregarLocalidades sets HouveErro to true before rethrowing, so the
                // flag is already set when the catch below runs.
                await CarregarLocalidades();


                HideLoading();
                NotBusy();
            }
            catch (AppException)
            {
                NotBusy();
                HideLoading();
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayWarningAlert("Atenção!", "Não foi possível recuperar os dados, verifique a sua conexão com a internet.");
                });
            }
        }

        public void MinimizeApp() => _device.MinimizeApp();

        #endregion

        #region Metodos

        private async Task CarregarLocalidades()
        {
            try
            {
                // A new random key is made on each call. The same string is sent to ListarPracas
                // and given to PracaCriptoServices, so a retry never reuses the key of an earlier
                // request.
                string randomChave = Guid.NewGuid().ToString();

                PracaCriptoServices pracaCriptoServices = new PracaCriptoServices(randomChave);
                // The PIN comes from the instance built on this call's key, and that same instance
                // later decrypts the reply.
                String PINAutenticacao = pracaCriptoServices.GerarPINAutenticacao();

                var pracas = await _pracaServices.ListarPracas(GlobalResources.Current.AppEnviroment.UrlBase, PINAutenticacao, randomChave);

                // Decryption replaces the raw list, so only decrypted entries are ever stored in
                // the global collection below.
                pracas = pracaCriptoServices.DescriptografarChavesPraca(pracas.ToList());

                // Replaces the whole global collection object rather than editing the old one.
                // HouveErro is cleared only after the list has been stored.
                GlobalResources.Current.Pracas = new System.Collections.ObjectModel.ObservableCollection<Infra.Business.Entities.PracaDTO>(pracas);
                HouveErro = false;

            }
            catch (Exception ex)
            {
                HouveErro = true;
                throw ex;
            }

        }
        /// <summary>
        /// Restores an earlier choice by looking up the cached PracaId in
        /// GlobalResources.Current.Pracas, so Pracas must already be loaded. With no cache, the
        /// current page stays. An id not found in the list sets Praca to null and also leaves the
        /// page as it is. A match becomes the current Praca and makes the login page the root.
        /// </summary>
        private async Task CarregarPracaCache()
        {
            try
            {
                var appCache = await _appServices.GetAppCache();

                if (appCache != null)
                {
                    GlobalResources.Current.Praca = GlobalResources.Current.Pracas.FirstOrDefault(p => p.id == appCache.PracaId);

                    if (GlobalResources.Current.Praca != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            NavigationService.SetMainPage(new NavigationPage(
                                NavigationService.GetPage(new LoginViewModel())));
                        });
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Requires GlobalResources.Current.Praca to be non-null. ExecuteLocalidadeCommand checks
        /// this before calling.
        /// </summary>
        private async Task SalvarPracaCache()
        {
            await _appServices.SalvarPracaAppCache(GlobalResources.Current.Praca.id);
        }
        #endregion


        #region Comandos
        ICommand _tentarNovamenteCommand;
        public ICommand TentarNovamenteCommand => _tentarNovamenteCommand ??
            (_tentarNovamenteCommand = new Command(async () => await ExecuteTentarNovamenteCommand()));

        public virtual async Task ExecuteTentarNovamenteCommand()
        {
            await Inicializar();
        }
        #endregion

        #region LocalidadeCommand

        ICommand _localidadeCommand;
        public ICommand LocalidadeCommand => _localidadeCommand ??
            (_localidadeCommand = new Command(async () => await ExecuteLocalidadeCommand()));

        /// <summary>
        /// With no Praca chosen, the command returns silently. Otherwise it saves the chosen id to
        /// the cache, waits half a second, and then, on the UI thread, makes a new NavigationPage
        /// holding the login page the main page.
        /// </summary>
        public virtual async Task ExecuteLocalidadeCommand()
        {
            if (GlobalResources.Current.Praca == null)
            {
                return ;
            }

            await SalvarPracaCache();
            await Task.Delay(500);

            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationService.SetMainPage(new NavigationPage(
                    NavigationService.GetPage(new LoginViewModel())));
            });
        }
        #endregion
    }
}
