/*
 * Backs a contact form that collects a name and phone number and opens the device's mail composer
 * addressed to an administrator email. Inicializar calls carregarEmailDestinatario, which stores
 * the service's answer in emailAdm. When nothing is loaded, it alerts and goes to a new
 * LoginViewModel. EnviarMessagemCommand validates Nome and Telefone, re-checks emailAdm, and
 * builds a subject, a body and a single recipient from emailAdm.valorParam. It then hands the
 * message to Xamarin.Essentials Email.ComposeAsync. CancelarCommand closes the popup. Error
 * properties are bound so each field can show its own message.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public class FaleConoscoViewModel : BaseLoginViewModel
    {
        private IUsuarioServices _usuarioServices;
        protected IKeyboardHelper _keyboardHelper;
        /// <summary>
        /// Shared between loading and sending. Its valorParam is used as the only recipient
        /// address, and it stays null if loading failed.
        /// </summary>
        private EmailAdmDTO _emailAdm;
        private ObservableCollection<EmailAdmDTO> _emailDestinatario;
        private ICommand _cancelarCommand;
        private ICommand _enviarMensagemCommand;
        /// <summary>
        /// Starts empty rather than null, so bindings and validation see a string from the outset.
        /// </summary>
        private string _nome = string.Empty;
        /// <summary>
        /// Like the other text properties, it raises PropertyChanged only when the value changes
        /// under ordinal comparison.
        /// </summary>
        public string Nome
        {
            get => _nome;
            set
            {
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nome = value;

                OnPropertyChanged(nameof(Nome));
            }
        }
        private string _nomeErro = string.Empty;
        public string NomeErro
        {
            get => _nomeErro;
            set
            {
                if (string.Equals(_nomeErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                _nomeErro = value;

                OnPropertyChanged(nameof(NomeErro));
            }
        }
        private string _telefone = string.Empty;
        public string Telefone
        {
            get => _telefone;
            set
            {
                if (string.Equals(_telefone, value, StringComparison.Ordinal))
                {
                    return;
                }
                _telefone = value;

                OnPropertyChanged(nameof(Telefone));
            }
        }
        private string _telefoneErro = string.Empty;
        public string TelefoneErro
        {
            get => _telefoneErro;
            set
            {
                if (string.Equals(_telefoneErro, value, StringComparison.Ordinal))
                {
                    return;
                }
                _telefoneErro = value;

                OnPropertyChanged(nameof(TelefoneErro));
            }
        }
        private string _termosDeUso;
        public string TermosDeUso
        {
            get => _termosDeUso;
            set
            {
                if (string.Equals(_termosDeUso, value, StringComparison.Ordinal))
                {
                    return;
                }
                _termosDeUso = value;

                OnPropertyChanged(nameof(TermosDeUso));
            }
        }

        /// <summary>
        /// Private, yet it still raises PropertyChanged through the same change check as the public
        /// properties.
        /// </summary>
        private EmailAdmDTO emailAdm
        {
            get => _emailAdm;

            set
            {
                if (Equals(_emailAdm, value))
                {
                    return;
                }

                _emailAdm = value;

                OnPropertyChanged(nameof(emailAdm));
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
        /// <summary>
        /// Services are resolved directly on the calling thread, so they are ready before
        /// Inicializar or any command runs.
        /// </summary>
        public FaleConoscoViewModel()
        {
            Title = "Fale Conosco";

            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
            _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
        }

        /// <summary>
        /// The busy guard stops overlapping loads. Only AppException is handled here, and other
        /// exceptions from the load are already absorbed inside carregarEmailDestinatario.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;
            try
            {
                Busy();
                await carregarEmailDestinatario();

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
        /// Both errors are reset and both checks run, so one submission can show both messages at
        /// once. The phone rule counts characters of any kind: "1199998888" (10) passes, "(11)
        /// 9999" (9) fails, and "(11)9999-8" (10) also passes.
        /// </summary>
        private bool ValidarFormulario()
        {
            NomeErro = string.Empty;

            if (Nome == null || string.IsNullOrEmpty(Nome) || string.IsNullOrWhiteSpace(Nome))
            {
                NomeErro = "Preencha o Nome";
            }

            TelefoneErro = string.Empty;

            if (Telefone == null || string.IsNullOrEmpty(Telefone) || string.IsNullOrWhiteSpace(Telefone) || Telefone.Length < 10)
            {
                TelefoneErro = "Preencha o Telefone corretamente (mínimo de 10 dígitos)";
            }

            return string.IsNullOrEmpty(NomeErro) && string.IsNullOrWhiteSpace(NomeErro) && string.IsNullOrEmpty(TelefoneErro) && string.IsNullOrWhiteSpace(TelefoneErro);
        }

        /// <summary>
        /// Created on first access and cached in the field, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand CancelarCommand
        {
            get => _cancelarCommand ?? (_cancelarCommand =
                       new Command(async () => await ExecuteCancelarCommand()));
        }

        public virtual async Task ExecuteCancelarCommand()
        {
            await NavigationService.PopPopupAsync();
        }

        /// <summary>
        /// Every exception from the service is logged and swallowed, so a failed call leaves
        /// emailAdm unchanged. On first load that means null, which triggers the alert and the
        /// navigation back to login.
        /// </summary>
        private async Task carregarEmailDestinatario()
        {
            try
            {
                emailAdm = await _usuarioServices.ConsultarEmailAdm(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado);
            }
            catch (Exception eu)
            {
                System.Diagnostics.Debug.WriteLine(eu);
            }

            if (emailAdm == null)
            {
                await DisplayAlertAsync("Erro ao carregar email destinatário. Entre em contato com o posto de atendimento.");
                // Navigation is posted to the main thread after the alert has been awaited.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PushAsync(new LoginViewModel());
                });
            }
        }
        /// <summary>
        /// Lazily created and cached, just as CancelarCommand is.
        /// </summary>
        public ICommand EnviarMessagemCommand
        {
            get => _enviarMensagemCommand ?? (_enviarMensagemCommand =
                       new Command(async () => await ExecuteEnviarMessagemCommand()));
        }
        /// <summary>
        /// There is no finally block, so every exit path clears the loading and busy state itself.
        /// </summary>
        public virtual async Task ExecuteEnviarMessagemCommand()
        {
            try
            {
                ShowLoading("Carregando...");
                Busy();
                if (ValidarFormulario())
                {

                    var assunto = "Fale Conosco - MoviCard";
                    // For Nome "A" and Telefone "1234567890" the body is "Nome: A\n Telefone:
                    // 1234567890", with a space after the line break.
                    var mensagem = "Nome: " + Nome + "\n Telefone: " + Telefone;
                    var destinatarios = new List<string>();
                    // Checked again because a failed load in Inicializar can leave emailAdm null.
                    // The loading state is cleared here because this return skips the shared
                    // cleanup below.
                    if (emailAdm == null)
                    {
                        HideLoading();
                        NotBusy();
                        await DisplayAlertAsync("Erro ao carregar email destinatário. Entre em contato com o posto de atendimento.");
                        return;
                    }
                    destinatarios.Add(emailAdm.valorParam);

                    var message = new EmailMessage
                    {
                        Subject = assunto,
                        Body = mensagem,
                        To = destinatarios,
                    };

                    try
                    {
                        // The body is not sent from here. The device's mail composer opens with
                        // subject, body and recipient pre-filled, and the user sends it.
                        await Email.ComposeAsync(message);
                    }
                    catch (Exception ed)
                    {
                        // When the composer cannot be opened, the app returns to login and tells
                        // the user to install a mail app. The loading state is then cleared by the
                        // lines after the if/else.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushAsync(new LoginViewModel());
                            await DisplayAlertAsync("Seu dispositivo nao possui aplicativo para envio de e-mails. Instale um a partir da loja de aplicativos e tente novamente.");
                        });
                    }
                }
                else
                {
                    // A failed validation also shows a generic alert beside the per-field errors.
                    await DisplayAlertAsync("Preencha todos os campos");
                }
                HideLoading();
                NotBusy();

            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            catch (Exception ex)
            {
                HideLoading();
                NotBusy();
                System.Diagnostics.Debug.WriteLine(ex);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Não foi possível enviar a mensagem. Tente novamente.", "OK");
                });
            }
        }
    }
}
