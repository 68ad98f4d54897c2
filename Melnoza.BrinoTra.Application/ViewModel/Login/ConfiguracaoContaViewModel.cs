/*
 * Lets a signed-in user delete their account after re-entering the password, through a flow that
 * authenticates, asks for confirmation and then deletes. The constructor resolves the navigation,
 * keyboard and user services from the IoC container. ExecuteLoginCommand validates Password, then
 * AutenticarUsuario checks the credentials against the login in
 * GlobalResources.Current.DadosUsuario and caches that user in dadosUsuario. If the user confirms,
 * ExcluirUsuarioSistema receives that user's id and email. A reply whose mensagem contains
 * "sucesso" leads to a new LoginViewModel. IsBusy blocks re-entry, and alerts and navigation are
 * posted to the main thread.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public class ConfiguracaoContaViewModel : BaseLoginViewModel
    {
        private IUsuarioServices _usuarioServices;
        protected IKeyboardHelper _keyboardHelper;
        private string _usernameError;
        private string _passwordError;
        /// <summary>
        /// Set by AutenticarUsuario from the global user data, and supplies the id and email sent
        /// with the deletion request.
        /// </summary>
        private UsuarioDTO _dadosUsuario;
        private ObservableCollection<EmailAdmDTO> _emailDestinatario;

        /// <summary>
        /// The setter notifies only when the new text differs by ordinal comparison, so assigning
        /// the same message twice raises no PropertyChanged.
        /// </summary>
        public string UsernameError
        {
            get => _usernameError;
            set
            {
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

        /// <summary>
        /// object.Equals is used here, so assigning the same instance, or one the DTO's Equals
        /// treats as equal, raises no notification.
        /// </summary>
        public UsuarioDTO dadosUsuario
        {
            get => _dadosUsuario;

            set
            {
                if (Equals(_dadosUsuario, value))
                {
                    return;
                }

                _dadosUsuario = value;

                OnPropertyChanged(nameof(dadosUsuario));
            }
        }

        public ObservableCollection<EmailAdmDTO> EmailDestinatario
        {
            get => _emailDestinatario;

            set
            {
                if (Equals(_emailDestinatario, value))
                {
                    return;
                }

                _emailDestinatario = value;

                OnPropertyChanged(nameof(EmailDestinatario));
            }
        }

        public ConfiguracaoContaViewModel()
        {
            Title = "Configuração da conta";

            // Resolution runs on a thread-pool task, and Wait blocks the constructor until all
            // three services are assigned, so every command sees them set.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
            }).Wait();
        }

        /// <summary>
        /// Returns at once while another operation holds IsBusy, and the finally block clears the
        /// busy flag on every path, including after an AppException alert.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;
            try
            {
                Busy();


            }
            catch (AppException e)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", e.Message, "OK");
            }

            finally
            {
                NotBusy();
            }
        }

        /// <summary>
        /// PasswordError is cleared first so an earlier message does not linger, and a null, empty
        /// or whitespace-only password sets it. For example "   " sets "Preencha a Senha" and the
        /// method returns false.
        /// </summary>
        private bool ValidarFormulario()
        {
            PasswordError = string.Empty;

            if (Password == null || string.IsNullOrEmpty(Password) || string.IsNullOrWhiteSpace(Password))
            {
                PasswordError = "Preencha a Senha";
            }

            return string.IsNullOrEmpty(PasswordError) && string.IsNullOrWhiteSpace(PasswordError);
        }

        /// <summary>
        /// Reused from the base login flow and overridden here as authenticate, confirm, then
        /// delete.
        /// </summary>
        public override async Task ExecuteLoginCommand()
        {
            if (IsBusy)
                return;
            try
            {
                ShowLoading("Carregando...");
                Busy();

                // An invalid form skips all alerts, and the user sees only the PasswordError text
                // bound to the view.
                if (ValidarFormulario())
                {
                    ShowLoading("Carregando...");
                    if (await AutenticarUsuario())
                    {
                        // Declining the confirmation clears the loading state and returns; the
                        // finally block still runs after that return.
                        if (await DisplayQuestionAsync("Atenção!", "Após exclusão da sua conta você não terá mais acesso ao aplicativo. Caso possua um cartão de transporte ativo, esse permanecerá funcionando normalmente. Realmente deseja continuar e excluir a conta?"))
                        {
                            try
                            {
                                ShowLoading("Excluindo a conta...");

                                // The deletion call sends the current place's host and
                                // RawDescriptografado, the cached user's id and email, and the
                                // typed password.
                                var response = await _usuarioServices.ExcluirUsuarioSistema(
                                    GlobalResources.Current.Praca.host,
                                    GlobalResources.Current.Praca.RawDescriptografado,
                                    dadosUsuario.id,
                                    dadosUsuario.email,
                                    Password);

                                // Success is recognised only by a case-sensitive substring of the
                                // server message. A reply saying "Sucesso" takes the else branch
                                // and is shown as an error.
                                if (response.mensagem.Contains("sucesso"))
                                {
                                    // Both tasks are discarded, so navigation and the success
                                    // alert start together on the UI thread without being awaited.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        _ = NavigationService.PushAsync(new LoginViewModel());
                                        _ = DisplaySuccessAlert("Sucesso", "Conta excluída com sucesso.");
                                    });

                                }
                                else
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        _ = DisplayErrorAlert("Atenção", response.mensagem);
                                    });
                                }
                            }
                            catch (Exception es)
                            {
                                throw es;
                            }


                        }
                        else
                        {
                            HideLoading();
                            NotBusy();
                            return;
                        }
                    }
                    else
                    {
                        // Failed authentication pops the current page before showing the
                        // invalid-credentials alert.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _ = NavigationService.PopAsync();
                            _ = DisplayErrorAlert("Atenção", "Credenciais inválidas, tente novamente.");
                        });
                    }
                }

                HideLoading();
                NotBusy();

            }
            catch (Exception se)
            {
                // Any exception reaching here, including one rethrown from the deletion block, is
                // shown as its raw message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _ = DisplayErrorAlert("Atenção", se.Message);
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Returns true only when the service returns a user, that user is not flagged
        /// NaoEncontrado, and dadosUsuario is non-null. A RestException gives false, while any
        /// other exception reaches ExecuteLoginCommand's handler.
        /// </summary>
        private async Task<bool> AutenticarUsuario()
        {
            try

            {
                // Copied before the call so the login sent and the id and email used later for
                // deletion come from the same object.
                dadosUsuario = GlobalResources.Current.DadosUsuario;
                UsuarioAutenticadoDTO usuario = await _usuarioServices.AutenticarUsuario(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, dadosUsuario.login, Password);

                return usuario != null && !usuario.NaoEncontrado && dadosUsuario != null;
            }
            catch (RestException e)
            {
                return false;
            }
        }

    }
}
