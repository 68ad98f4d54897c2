/*
 * Holds the login screen's bindable state (field error texts, a city photo path, a praça name and
 * an error flag) and resolves its services from the application container when it is built. Each
 * public property setter compares the new value with the stored one and raises PropertyChanged
 * only when it differs, so bound views refresh once per real change. The constructor fills every
 * service field before it returns, so MinimizeApp and the rest of the partial class can use them
 * right after construction.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Services;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public partial class LoginViewModel : BaseLoginViewModel
    {
        private IDevice _deviceValue;
        private IUsuarioServices _usuarioServices;
        private IAppServices _appServices;
        private IFacebookService _facebookService;
        private IGoogleService _googleService;
        private IRecadastramentoService _recadastramentoService;
        private ICadastrosOperacionaisService _cadastrosOperacionaisService;
        private IPracaServices _pracaServicesValue;
        private string _usernameError;
        private string _passwordError;
        private string _cityPhoto;
        private string _nomePraca;
        private bool _houveErro;
        private ICommand _cadastrarCommand;
        private ICommand _esqueciSenhaCommand;
        private ICommand _enviarCommand;
        private ICommand _alterarLocalidadeCommand;

        /// <summary>
        /// Private wrapper over _deviceValue; assigning a different instance raises a change
        /// notification under the name "_device", and assigning the same instance again is ignored.
        /// </summary>
        private IDevice _device
        {
            get => _deviceValue; 
            set
            {
                if (Equals(_deviceValue, value))
                {
                    return;
                }
                _deviceValue = value;
                OnPropertyChanged(nameof(_device));
            }
        }

        /// <summary>
        /// Same pattern as _device: a change notification is raised only when a different instance
        /// is stored.
        /// </summary>
        private IPracaServices _pracaServices
        {
            get => _pracaServicesValue; 
            set
            {
                if (Equals(_pracaServicesValue, value))
                {
                    return;
                }
                _pracaServicesValue = value;
                OnPropertyChanged(nameof(_pracaServices));
            }
        }

        public string UsernameError
        {
            get => _usernameError;
            set
            {
                // Ordinal comparison, so "Senha" and "senha" count as different and a change of
                // letter case alone still notifies; null replaced by null counts as equal and
                // raises nothing.
                if (string.Equals(_usernameError, value, StringComparison.Ordinal))
                {
                    return;
                }
                _usernameError = value;
                OnPropertyChanged(nameof(UsernameError));
            }
        }

        public string PasswordError
        {
            get => _passwordError;
            set
            {
                if (string.Equals(_passwordError, value, StringComparison.Ordinal))
                {
                    return;
                }
                _passwordError = value;
                OnPropertyChanged(nameof(PasswordError));
            }
        }

        public string CityPhoto
        {
            get => _cityPhoto;
            set
            {
                if (string.Equals(_cityPhoto, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cityPhoto = value;
                OnPropertyChanged(nameof(CityPhoto));
            }
        }

        public string NomePraca
        {
            get => _nomePraca;
            set
            {
                if (string.Equals(_nomePraca, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nomePraca = value;
                OnPropertyChanged(nameof(NomePraca));
            }
        }

        public bool HouveErro
        {
            get => _houveErro;
            set
            {
                if (_houveErro == value)
                {
                    return;
                }
                _houveErro = value;
                OnPropertyChanged(nameof(HouveErro));
            }
        }

        public LoginViewModel()
        {
            // Resolution runs on a thread-pool task and Wait blocks the constructor until it
            // finishes, so the object never leaves the constructor with these fields still null;
            // if any Resolve throws, Wait rethrows it wrapped in an AggregateException and
            // construction fails.
            Task.Run(()=> {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
                _appServices = IoCContainer.Container.Resolve<IAppServices>();
                _facebookService = IoCContainer.Container.Resolve<IFacebookService>();
                _googleService = IoCContainer.Container.Resolve<IGoogleService>();
                // Assigned through the _device property, which raises PropertyChanged for
                // "_device"; _pracaServices below does the same for its own name.
                _device = IoCContainer.Container.Resolve<IDevice>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _cadastrosOperacionaisService = IoCContainer.Container.Resolve<ICadastrosOperacionaisService>();
                _pracaServices = IoCContainer.Container.Resolve<IPracaServices>();
            }).Wait();
        }

        /// <summary>
        /// Delegates to the device service that the constructor resolved into _device.
        /// </summary>
        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }
    }
}
