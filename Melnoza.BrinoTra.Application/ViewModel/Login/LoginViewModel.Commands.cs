/*
 * Drives the login screen. It validates the form and authenticates against the selected Praca's
 * host, using either the typed password or one stored in SecureStorage under "passwordSigo" and
 * unlocked by biometrics. It then loads the user's feature parameters into GlobalResources, caches
 * login and Praca, and routes to a password change or the main page. Inicializar fills the Praca
 * name and cached username and starts biometric login when a password is stored. Other commands
 * open registration, password recovery, contact or location selection. Busy flags and the loading
 * overlay bracket the long operations, and AppException messages surface as alerts.
 */
using Melnoza.BrinoTra.Application.IoC;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Autofac;
using Melnoza.BrinoTra.Application.ViewModel.Base;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Windows.Input;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public partial class LoginViewModel : BaseLoginViewModel
    {
        #region Public Methods

        /// <summary>
        /// Resets both error messages, then sets one for each blank or whitespace field. Returns
        /// true only when neither message was set; for example, a filled username with a blank
        /// password gives false and shows only PasswordError.
        /// </summary>
        private bool ValidarFormulario()
        {
            UsernameError = string.Empty;
            PasswordError = string.Empty;

            if (string.IsNullOrEmpty(Username) || string.IsNullOrWhiteSpace(Username))
            {
                UsernameError = "Preencha o Email.";
            }

            if (string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
            {
                PasswordError = "Preencha a Senha";
            }

            return string.IsNullOrEmpty(UsernameError) && string.IsNullOrWhiteSpace(UsernameError) && string.IsNullOrEmpty(PasswordError) && string.IsNullOrWhiteSpace(PasswordError);
        }

        /// <summary>
        /// Works like ValidarFormulario but requires only Username. It clears PasswordError so no
        /// stale password message stays, because the biometric login takes the password from
        /// storage.
        /// </summary>
        private bool ValidarEmail()
        {
            PasswordError = string.Empty;
            UsernameError = string.Empty;
            if (string.IsNullOrEmpty(Username) || string.IsNullOrWhiteSpace(Username))
            {
                UsernameError = "Preencha o Email.";
            }

            return string.IsNullOrEmpty(UsernameError) && string.IsNullOrWhiteSpace(UsernameError) && string.IsNullOrEmpty(PasswordError) && string.IsNullOrWhiteSpace(PasswordError);
        }

        /// <summary>
        /// Returns at once while busy. After a valid form the login is marked non-social, and the
        /// steps run in order: authenticate, load parameters, save the login and Praca caches, then
        /// route. A false authentication hides the overlay and posts a generic alert. Only
        /// AppException is caught, and that path hides the overlay, clears busy and shows the
        /// message.
        /// </summary>
        public override async Task ExecuteLoginCommand()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                if (ValidarFormulario())
                {
                    GlobalResources.Current.LoginSocial = RedeSocialEnum.Nenhum;

                    if (await AutenticarUsuario())
                    {
                        ShowLoading("Carregando parametrização do usuário");
                        await CarregarParametrizacao();

                        await SalvarLoginCache();
                        await SalvarPracaCache();

                        DirecionarUsuarioLogado();
                    }
                    else
                    {
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await base.DisplayAlertAsync("Atenção!", $"Não foi possível fazer login, tente novamente.", "OK");
                        });
                    }
                }

                // Also reached after an invalid form, so the field errors stay visible with the
                // overlay hidden and busy cleared.
                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Biometric path that runs only when a password is stored under "passwordSigo" and
        /// Username is filled. Otherwise it just clears the overlay and busy state. Success,
        /// failure and AppException are handled as in ExecuteLoginCommand.
        /// </summary>
        public async Task LoginWithAutentication()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                if(await SecureStorage.GetAsync("passwordSigo") != null && ValidarEmail())
                {
                    GlobalResources.Current.LoginSocial = RedeSocialEnum.Nenhum;

                    if (await AutenticarUsuarioWithBiometrics())
                    {
                        ShowLoading("Carregando parametrização do usuário");
                        await CarregarParametrizacao();

                        await SalvarLoginCache();
                        await SalvarPracaCache();

                        DirecionarUsuarioLogado();
                    }
                    else
                    {
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await base.DisplayAlertAsync("Atenção!", $"Não foi possível fazer login, tente novamente.", "OK");
                        });
                    }
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
        }

        /// <summary>
        /// GlobalResources.Current.Praca must already be set, since its description is read first.
        /// The cached username is restored before the biometric attempt, which needs Username.
        /// </summary>
        public async Task Inicializar()
        {
            NomePraca = GlobalResources.Current.Praca.descricao;
            await CarregarAppCache();
            if (await SecureStorage.GetAsync("passwordSigo") != null)
                await LoginWithAutentication();
        }

        private async Task CarregarAppCache()
        {
            try
            {
                AppCacheDTO appCache = await _appServices.GetAppCache();
                // A missing cache leaves Username null instead of failing.
                Username = appCache?.Username;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task CarregarLocalidadesLogin()
        {
            try
            {
                // One fresh GUID nonce serves both to build the authorization PIN and as a request
                // argument. The same PracaCriptoServices instance then decrypts each Praca's keys.
                var nonce = System.Guid.NewGuid().ToString();
                var pracaServices = new PracaCriptoServices(nonce);

                var authorization = pracaServices.GerarPINAutenticacao();

                var listaPracas = await _pracaServices.ListarPracas(GlobalResources.Current.AppEnviroment.UrlBase, authorization, nonce);

                listaPracas = pracaServices.DescriptografarChavesPraca(listaPracas.ToList());

                GlobalResources.Current.Pracas = new ObservableCollection<PracaDTO>(listaPracas);

                // HouveErro records the outcome and is set to true before the exception
                // propagates.
                HouveErro = false;
            }
            catch (Exception ex)
            {
                HouveErro = true;
                throw ex;
            }
        }

        private async Task SalvarPracaCache()
        {
            await _appServices.SalvarPracaAppCache(GlobalResources.Current.Praca.id);
        }

        private async Task SalvarLoginCache()
        {
            await _appServices.SalvarLoginAppCache(Username);
        }

        private async Task SalvarLoginSocialCache(string socialId, string socialToken)
        {
            await _appServices.SalvarLoginSocialAppCache(socialId, socialToken);
        }

        /// <summary>
        /// Authenticates, then fetches the user data by username. When both succeed and the typed
        /// password differs from the stored one, or none is stored, it offers to save the typed
        /// password for biometric login. CachearUsuario runs on both outcomes, possibly with null
        /// results. Returns true only when the user was found and its data came back.
        /// </summary>
        private async Task<bool> AutenticarUsuario()
        {
            string passwordRecover = null;
            string passwordSavedLocally = "";
            var usuarioAutenticado = await _usuarioServices.AutenticarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Username, Password);
            var dadosUsuario = await _usuarioServices.ConsultarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Username);

            if ((passwordRecover == null || String.IsNullOrEmpty(passwordRecover) || String.IsNullOrWhiteSpace(passwordRecover))
                && usuarioAutenticado != null && !usuarioAutenticado.NaoEncontrado && dadosUsuario != null)
            {
                var passwordSave = await SecureStorage.GetAsync("passwordSigo");
                if (passwordSave != null) { passwordSavedLocally = passwordSave; }

                if (!passwordSavedLocally.Equals(Password))
                {
                    await LoginServices.AskToSavePasswordWithBiometricsAsync(Password);
                }
            }

            await LoginServices.CachearUsuario(usuarioAutenticado, dadosUsuario);

            return usuarioAutenticado != null && !usuarioAutenticado.NaoEncontrado && dadosUsuario != null;
        }

        private async Task<bool> AutenticarUsuarioWithBiometrics()
        {
            string passwordRecover = null;

            // With no typed password, the stored one is unlocked through biometrics and used. If
            // that yields null, Password stays null.
            if(Password == null)
            {
                passwordRecover = await LoginServices.AuthenticateUserWithBiometricsAsync();
                if (passwordRecover != null) { Password = passwordRecover; }
            }

            var usuarioAutenticado = await _usuarioServices.AutenticarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Username, Password);
            var dadosUsuario = await _usuarioServices.ConsultarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Username);

            // Only a typed password is compared with the stored one and offered for saving when it
            // differs. A password just recovered through biometrics is not offered again.
            if (passwordRecover == null)
            {
                var passSaved = await SecureStorage.GetAsync("passwordSigo");

                if (!passSaved.Equals(Password))
                {
                    await LoginServices.AskToSavePasswordWithBiometricsAsync(Password);
                }
            }

            await LoginServices.CachearUsuario(usuarioAutenticado, dadosUsuario);

            return usuarioAutenticado != null && !usuarioAutenticado.NaoEncontrado && dadosUsuario != null;
        }

        /// <summary>
        /// Authenticates with the network's token but looks up the user data by the social email.
        /// It caches and returns true under the same conditions as the password login.
        /// </summary>
        private async Task<bool> AutenticarUsuarioSocial(RedeSocialEnum redeSocial, string socialId, string socialEmail, string socialToken)
        {
            try
            {
                var usuarioAutenticado = await _usuarioServices.AutenticarUsuarioSocial(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado
                    , redeSocial, socialToken);
                var dadosUsuario = await _usuarioServices.ConsultarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado
                    , socialEmail);

                await LoginServices.CachearUsuario(usuarioAutenticado, dadosUsuario);

                return usuarioAutenticado != null && !usuarioAutenticado.NaoEncontrado && dadosUsuario != null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets PossuiRecarga from the card-recharge feature, excluding Praca id 8, and sets
        /// PossuiTicket when a ticket2d feature exists. CAS parameters are built only when the user
        /// has a recadastramento feature with a positive id and a non-empty host list, or when the
        /// app client is Barcas. Any failure, including a missing feature object, becomes a single
        /// AppException.
        /// </summary>
        private async Task CarregarParametrizacao()
        {
            try
            {
                GlobalResources.Current.PossuiRecarga = GlobalResources.Current.Usuario.funcionalidade.recarga.recargaCartao && GlobalResources.Current.Praca.id != 8;
                GlobalResources.Current.PossuiTicket = GlobalResources.Current.Usuario.funcionalidade.ticket2d != null;

                if (!(GlobalResources.Current.Usuario.funcionalidade.recadastramento != null
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.id > 0
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host != null
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host.Count() > 0) &&
                    GlobalResources.Current.AppClient?.Codigo != AppClientEnum.Barcas.Codigo)
                {
                    return;
                }

                // Without a CadastrosOperacionais product entry, ParametrosCas is left as it was.
                var produtoCas = GlobalResources.Current.Usuario.funcionalidade.produtos.FirstOrDefault(p =>
                    p.produto.Equals(ProdutoE1URLEnum.CadastrosOperacionais.Code));

                if (produtoCas != null)
                {
                    if (GlobalResources.Current.Usuario.funcionalidade.cidade != null) //Prioriza a cidade do estudante
                    {
                        // CasDatabase takes the city id here.
                        GlobalResources.Current.ParametrosCas = new ParametrosCasDTO
                        {
                            CasUrl = GlobalResources.Current.Usuario.funcionalidade.cas.url,
                            CasCadastrosOperacionaisUrl = produtoCas.host,
                            CasUsername = GlobalResources.Current.Praca.RawDescriptografado.user,
                            CasPassword = GlobalResources.Current.Praca.RawDescriptografado.cred,
                            CasDatabase = GlobalResources.Current.Usuario.funcionalidade.cidade.id
                        };

                        if (GlobalResources.Current.Praca.id == 1) //Barcas
                        {
                            // The Barcas parameters are fetched with the ParametrosCas just
                            // stored, so that assignment has to come first.
                            GlobalResources.Current.ParametrosBarcas = await _cadastrosOperacionaisService.ObterParametros(GlobalResources.Current.ParametrosCas);
                        }
                    }
                    else
                    {
                        // Without a city, database 1 is used; the other values match the branch
                        // above.
                        GlobalResources.Current.ParametrosCas = new ParametrosCasDTO
                        {
                            CasUrl = GlobalResources.Current.Usuario.funcionalidade.cas.url,
                            CasCadastrosOperacionaisUrl = produtoCas.host,
                            CasUsername = GlobalResources.Current.Praca.RawDescriptografado.user,
                            CasPassword = GlobalResources.Current.Praca.RawDescriptografado.cred,
                            CasDatabase = 1
                        };

                        if (GlobalResources.Current.Praca.id == 1) //Barcas
                        {
                            GlobalResources.Current.ParametrosBarcas = await _cadastrosOperacionaisService.ObterParametros(GlobalResources.Current.ParametrosCas);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new AppException("Não foi possível carregar os parâmetros.");
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// A new Command is created on every read. The url argument is overwritten with a fixed
        /// privacy-policy address before launching, and a launch failure is shown as an alert.
        /// </summary>
        public ICommand ClickCommand => new Command<String>(async (url) =>
        {
            url = "https://www.portal.example/politica-de-privacidade/";
            try
            {
                await Launcher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                await base.DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
        });

        /// <summary>
        /// Users flagged novaSenha get AlterarSenhaViewModel pushed with their username. Everyone
        /// else gets the MainViewModel page set as the main page.
        /// </summary>
        private void DirecionarUsuarioLogado()
        {
            if (GlobalResources.Current.Usuario.novaSenha)
            {
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new AlterarSenhaViewModel(Username)));
                return;
            }

            Device.BeginInvokeOnMainThread(() => { NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel())); });
        }

        #endregion

        #region CadastrarCommand

        public ICommand CadastrarCommand =>
            _cadastrarCommand ?? (_cadastrarCommand = new Command(async () => await ExecuteCadastrarCommand()));

        /// <summary>
        /// Busy is cleared right after the push is posted to the main thread, not after the page
        /// opens; ExecuteEnviarCommand works the same way.
        /// </summary>
        public virtual async Task ExecuteCadastrarCommand()
        {
            if (IsBusy) return;
            try
            {
                Busy();
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new CadastroUsuarioViewModel()));
                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await base.DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region EsqueciSenhaCommand

        public ICommand EsqueciSenhaCommand =>
            _esqueciSenhaCommand ?? (_esqueciSenhaCommand = new Command(async () => await ExecuteEsqueciSenhaCommand()));

        /// <summary>
        /// Opens RecuperarSenhaViewModel as a popup and neither checks nor sets the busy flag.
        /// </summary>
        public virtual async Task ExecuteEsqueciSenhaCommand()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushPopupAsync(new RecuperarSenhaViewModel()));
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => await base.DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region EnviarCommand

        public ICommand EnviarCommand =>
            _enviarCommand ?? (_enviarCommand = new Command(async () => await ExecuteEnviarCommand()));

        private async Task ExecuteEnviarCommand()
        {
            if (IsBusy) return;

            try
            {
                Busy();
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new FaleConoscoViewModel()));
                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await base.DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region AlterarLocalidadeCommand

        /// <summary>
        /// The async lambda only calls the synchronous method, which sets
        /// AlterarLocalidadeViewModel's page as the main page on the main thread.
        /// </summary>
        public ICommand AlterarLocalidadeCommand =>
            _alterarLocalidadeCommand ?? (_alterarLocalidadeCommand = new Command(async () => ExecuteAlterarLocalidadeCommand()));

        public virtual void ExecuteAlterarLocalidadeCommand()
        {
            Device.BeginInvokeOnMainThread(() => { NavigationService.SetMainPage(NavigationService.GetPage(new Localidade.AlterarLocalidadeViewModel())); });
        }
        #endregion
    }
}
