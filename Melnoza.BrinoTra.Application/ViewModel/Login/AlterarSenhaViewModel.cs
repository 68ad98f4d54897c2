/*
 * Drives the password change screen for a given user. The user enters an access code and the new
 * password twice, and confirming validates these fields and sends them to the user service.
 * Validation failures are thrown as DomainValidationException inside the try, and the catch shows
 * AppException messages as alerts. A successful reply shows its message and then replaces the main
 * page with one built from a new MainViewModel. A failed reply shows its message and leaves the
 * screen in place.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public class AlterarSenhaViewModel : NavigationViewModel
    {
        #region Propriedades

        /* Services */
        protected IUsuarioServices _usuarioServices
        {
            get { return _usuarioServicesField; }
            set
            {
                if (object.Equals(_usuarioServicesField, value))
                {
                    return;
                }
                _usuarioServicesField = value;
                OnPropertyChanged(nameof(_usuarioServices));
            }
        }
        private IUsuarioServices _usuarioServicesField;


        public string Usuario
        {
            get => usuarioField;
            set
            {
                if (string.Equals(usuarioField, value, StringComparison.Ordinal))
                {
                    return;
                }
                usuarioField = value;
                OnPropertyChanged(nameof(Usuario));
            }
        }
        private string usuarioField;
        public string CodigoAcesso
        {
            get => codigoAcessoField;
            set
            {
                if (string.Equals(codigoAcessoField, value, StringComparison.Ordinal))
                {
                    return;
                }
                codigoAcessoField = value;
                OnPropertyChanged(nameof(CodigoAcesso));
            }
        }
        private string codigoAcessoField;
        public string NovaSenha
        {
            get => novaSenhaField;
            set
            {
                if (string.Equals(novaSenhaField, value, StringComparison.Ordinal))
                {
                    return;
                }
                novaSenhaField = value;
                OnPropertyChanged(nameof(NovaSenha));
            }
        }
        private string novaSenhaField;
        public string NovaSenhaConfirmacao
        {
            get => novaSenhaConfirmacaoField;
            set
            {
                if (string.Equals(novaSenhaConfirmacaoField, value, StringComparison.Ordinal))
                {
                    return;
                }
                novaSenhaConfirmacaoField = value;
                OnPropertyChanged(nameof(NovaSenhaConfirmacao));
            }
        }
        private string novaSenhaConfirmacaoField;
        #endregion


        public AlterarSenhaViewModel(string usuario)
        {
            Title = "Alterar senha";
            // Both services are resolved synchronously, so they are set before any command can
            // run.
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
            Usuario = usuario;
            // The fields start as empty strings, and the validation in ExecuteConfirmarCommand
            // treats empty the same as missing.
            CodigoAcesso = string.Empty;
            NovaSenha = string.Empty;
            NovaSenhaConfirmacao = string.Empty;
        }

        #region Métodos
        public async Task Inicializar()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // Busy and NotBusy run back to back with no work between them, so this only
                // toggles the flag.
                Busy();
                NotBusy();
            }
            catch (AppException apex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", apex.Message, "OK");
                });
            }
        }
        private async Task<EsqueciSenhaDTO> AlterarSenha()
        {
            // Sends the Praca host and RawDescriptografado from GlobalResources, along with the
            // user, access code and new password. The result carries Sucesso and Mensagem.
            return await _usuarioServices.AlterarSenha(
                GlobalResources.Current.Praca.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                Usuario,
                CodigoAcesso,
                NovaSenha
            );
        }
        #endregion

        #region Comandos
        /* Confirmar    */
        public ICommand ConfirmarCommand => _confirmarCommand ?? (_confirmarCommand = new Command(async () => await ExecuteConfirmarCommand()));
        private ICommand _confirmarCommand;
        public virtual async Task ExecuteConfirmarCommand()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                // The indicator and busy flag go up before validation, and both the end of the try
                // and the catch take them down again.
                ShowLoading("Carregando...");
                Busy();

                // The checks run in a fixed order and stop at the first failure: access code, new
                // password, repeated password, then equality. Whitespace-only input counts as
                // missing.
                if (string.IsNullOrEmpty(CodigoAcesso) || string.IsNullOrWhiteSpace(CodigoAcesso))
                {
                    throw new DomainValidationException("Informe o código de acesso.");
                }

                if (string.IsNullOrEmpty(NovaSenha) || string.IsNullOrWhiteSpace(NovaSenha))
                {
                    throw new DomainValidationException("Informe a nova senha.");
                }

                if (string.IsNullOrEmpty(NovaSenhaConfirmacao) || string.IsNullOrWhiteSpace(NovaSenhaConfirmacao))
                {
                    throw new DomainValidationException("Repita a nova senha.");
                }


                // string.Equals here is ordinal and case-sensitive, so "Abc1" and "abc1" do not
                // match.
                if (!NovaSenha.Equals(NovaSenhaConfirmacao))
                {
                    throw new DomainValidationException("Não foi possível confirmar a nova senha, informe novamente.");
                }

                // Reached only when all four checks pass.
                var alterarSenha = await AlterarSenha();

                if (alterarSenha.Sucesso)
                {
                    // The alert is awaited before the main page is swapped, so the message appears
                    // on this screen first.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync(alterarSenha.Mensagem);
                        NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlertAsync("Atenção!", alterarSenha.Mensagem, "OK");
                    });
                }

                // Runs right after the alert is posted, so the indicator is hidden without waiting
                // for the alert to be dismissed.
                HideLoading();
                NotBusy();
            }
            catch (AppException apex)
            {
                HideLoading();
                // The typed values are not cleared, so the user can correct them and confirm
                // again.
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", apex.Message, "OK");
                });
            }
        }
        #endregion
    }
}
