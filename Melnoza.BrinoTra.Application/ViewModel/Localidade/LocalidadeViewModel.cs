/*
 * View model for choosing the praça (locality) at startup and when changing it. Inicializar reads
 * the app cache. With no cached PracaId it loads the list of praças for the user to pick.
 * Otherwise it fetches that praça, saves its id back to the cache and replaces the main page with
 * login. Each server call uses a fresh GUID; a PracaCriptoServices built from it generates the
 * authentication PIN, and the same instance decrypts the keys in the response. Results go into
 * `GlobalResources.Current.Pracas` and `Praca`, which the login flow and other screens read.
 * HouveErro records whether the last load failed.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Infra;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;


namespace Melnoza.BrinoTra.Application.ViewModel.Localidade
{
    public class LocalidadeViewModel : NavigationViewModel
    {
        private IDevice _deviceField;
        /// <summary>
        /// Same change-checked wrapper pattern as `_pracaServices` and `_appServices`: each raises
        /// PropertyChanged under its own private name only when a new instance is assigned.
        /// </summary>
        private IDevice _device
        {
            get => _deviceField;
            set
            {
                if (object.Equals(_deviceField, value))
                    return;
                _deviceField = value;
                OnPropertyChanged("_device");
            }
        }

        private IPracaServices _pracaServicesField;
        private IPracaServices _pracaServices
        {
            get => _pracaServicesField;
            set
            {
                if (object.Equals(_pracaServicesField, value))
                    return;
                _pracaServicesField = value;
                OnPropertyChanged("_pracaServices");
            }
        }

        private IAppServices _appServicesField;
        private IAppServices _appServices
        {
            get => _appServicesField;
            set
            {
                if (object.Equals(_appServicesField, value))
                    return;
                _appServicesField = value;
                OnPropertyChanged("_appServices");
            }
        }

        private bool _houveErro { get; set; }

        /// <summary>
        /// Bindable error flag. Each loader sets it to false after success and to true before
        /// rethrowing a failure, so the view can show a retry option such as
        /// TentarNovamenteCommand.
        /// </summary>
        public bool HouveErro
        {
            get => _houveErro;
            set
            {
                if (_houveErro == value)
                    return;
                _houveErro = value;
                OnPropertyChanged("HouveErro");
            }
        }

        public LocalidadeViewModel()
        {
            // Wait makes the constructor block until the services are resolved, so Inicializar can
            // use them immediately.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _pracaServices = IoCContainer.Container.Resolve<IPracaServices>();
                _appServices = IoCContainer.Container.Resolve<IAppServices>();
                _device = IoCContainer.Container.Resolve<IDevice>();

            }).Wait();
        }

        public async Task Inicializar()
        {
            // Returns at once while IsBusy is set, so a second tap on retry does nothing while a
            // load is running.
            if (IsBusy)
                return;

            try
            {
                Busy();
                ShowLoading("Carregando Informações");
                AppCacheDTO appCache = await _appServices.GetAppCache();

                // Example: a null cache or PracaId 0 loads the list for selection; a PracaId of 7
                // fetches praça 7 and goes straight to login.
                if ((appCache?.PracaId ?? 0) == 0)
                {
                    await CarregarLocalidades();
                }
                else
                {
                    // Order matters: CarregarPraca sets `GlobalResources.Current.Praca`,
                    // SalvarPracaCache reads its id, and only then does NavigateToLogin switch
                    // pages.
                    await CarregarPraca();
                    await SalvarPracaCache();
                    NavigateToLogin();
                }
                HideLoading();
                NotBusy();
            }
            catch (AppException)
            {
                NotBusy();
                HideLoading();
                // The alert is marshalled to the UI thread because this code may resume off it
                // after the awaits.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayWarningAlert("Atenção!", "Não foi possível recuperar os dados, verifique a sua conexão com a internet.");
                });
            }
        }

        /// <summary>
        /// Reloads the praça list, then CarregarPracaCache goes straight to login if the cached
        /// praça is still in the new list. Otherwise the user stays here to pick one.
        /// </summary>
        public async Task AlterarPraca()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();
                ShowLoading("Buscando Localidades");
                await CarregarLocalidades();
                await CarregarPracaCache();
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

        public void MinimizeApp()
         => _device.MinimizeApp();

        public async Task CarregarLocalidades()
        {
            try
            {
                // A new uid for every request. The PIN is derived from it, and both are sent to
                // ListarPracas.
                string uid = Guid.NewGuid().ToString();
                PracaCriptoServices pracaCriptoServices = new PracaCriptoServices(uid);
                string pin = pracaCriptoServices.GerarPINAutenticacao();
                IEnumerable<PracaDTO> pracas = await _pracaServices.ListarPracas(GlobalResources.Current.AppEnviroment.UrlBase, pin, uid);

                // The same PracaCriptoServices instance, built with this uid, decrypts the keys of
                // the returned praças.
                pracas = pracaCriptoServices.DescriptografarChavesPraca(pracas.ToList());
                // Replaces the collection object itself, so anything still holding the previous
                // instance does not see the new items.
                GlobalResources.Current.Pracas = new ObservableCollection<PracaDTO>(pracas);

                // Reached only when the request and decryption both succeeded.
                HouveErro = false;
            }
            catch (Exception ex)
            {
                // The flag is set before rethrowing, so the view shows the error state and the
                // caller's handler still runs.
                HouveErro = true;
                throw ex;
            }
        }

        /// <summary>
        /// Same request as CarregarLocalidades, but it clears and refills the existing Pracas
        /// collection instead of replacing it, so bindings to it see the update. Requires
        /// `GlobalResources.Current.Pracas` to be non-null.
        /// </summary>
        public async Task CarregarLocalidadesLogin()
        {
            try
            {
                string uid = Guid.NewGuid().ToString();
                PracaCriptoServices pracaCriptoServices = new PracaCriptoServices(uid);
                string pin = pracaCriptoServices.GerarPINAutenticacao();
                IEnumerable<PracaDTO> pracas = await _pracaServices.ListarPracas(GlobalResources.Current.AppEnviroment.UrlBase, pin, uid);

                pracas = pracaCriptoServices.DescriptografarChavesPraca(pracas.ToList());
                GlobalResources.Current.Pracas.Clear();
                foreach (var praca in pracas)
                {
                    GlobalResources.Current.Pracas.Add(praca);
                }

                HouveErro = false;
            }
            catch (Exception ex)
            {
                HouveErro = true;
                throw ex;
            }
        }

        private async Task CarregarPraca()
        {
            try
            {
                string uid = Guid.NewGuid().ToString();
                PracaCriptoServices pracaCriptoServices = new PracaCriptoServices(uid);
                string pin = pracaCriptoServices.GerarPINAutenticacao();
                // Reads PracaId from the cache again instead of taking it as a parameter.
                int pracaId = (await _appServices.GetAppCache()).PracaId;
                PracaDTO praca = await _pracaServices.BuscarPraca(GlobalResources.Current.AppEnviroment.UrlBase, pin, uid, pracaId);
                // Single-praça variant of the decryption, using the instance that generated this
                // request's PIN.
                PracaDTO pracaDescriptografada = pracaCriptoServices.DescriptografarChavePraca(praca);
                GlobalResources.Current.Praca = pracaDescriptografada;
                HouveErro = false;
            }
            catch (Exception ex)
            {
                HouveErro = true;
                throw ex;
            }
        }


        private async Task CarregarPracaCache()
        {
            try
            {
                AppCacheDTO appCache = await _appServices.GetAppCache();
                if(appCache != null)
                {
                    // FirstOrDefault leaves Praca null when the cached id is not in the freshly
                    // loaded list, and then no navigation happens.
                    GlobalResources.Current.Praca = GlobalResources.Current.Pracas.FirstOrDefault(p => p.id == appCache.PracaId);
                    if (GlobalResources.Current.Praca != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A new NavigationPage as main page discards the current navigation
                            // stack and makes login the root.
                            NavigationService.SetMainPage(new NavigationPage(NavigationService.GetPage(new Login.LoginViewModel())));
                        });
                    }
                }
              
             
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requires `GlobalResources.Current.Praca` to be non-null; it persists that praça's id in
        /// the app cache.
        /// </summary>
        private async Task SalvarPracaCache()
            => await _appServices.SalvarPracaAppCache(GlobalResources.Current.Praca.id);

        #region Tentar Novamente Command

        ICommand _tentarNovamenteCommand;
        public ICommand TentarNovamenteCommand
        {
            get => _tentarNovamenteCommand ?? (_tentarNovamenteCommand = new Command(async () => await ExecuteTentarNovamenteCommand()));
        }

        /// <summary>
        /// Retry runs the whole Inicializar again, including the cache check, so a cached praça
        /// still goes straight to login.
        /// </summary>
        public virtual async Task ExecuteTentarNovamenteCommand() => await Inicializar();
        #endregion

        #region Localidade Command

        ICommand _localidadeCommand;
        public ICommand LocalidadeCommand
        {
            get => _localidadeCommand ?? (_localidadeCommand = new Command(async () => await ExecuteLocalidadeCommand()));
        }

        public virtual async Task ExecuteLocalidadeCommand()
        {
            // With no praça selected the command does nothing.
            if (GlobalResources.Current.Praca == null)
            {
                return ;
            }

            await SalvarPracaCache();
            await Task.Delay(500);
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationService.SetMainPage(new NavigationPage(NavigationService.GetPage(new Login.LoginViewModel())));
            });
        }
        #endregion

        /// <summary>
        /// Same page switch as in CarregarPracaCache and ExecuteLocalidadeCommand: login becomes
        /// the root of a new navigation stack on the UI thread.
        /// </summary>
        private void NavigateToLogin()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NavigationService.SetMainPage(new NavigationPage(NavigationService.GetPage(new Login.LoginViewModel())));
            });
        }
    }
}
