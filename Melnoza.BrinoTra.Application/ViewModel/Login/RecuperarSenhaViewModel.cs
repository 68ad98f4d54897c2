/*
 * A popup view model that takes an Email, checks it and asks IUsuarioServices.EsqueciSenha for
 * recovery. The service and navigation are resolved from the IoC container at construction.
 * ConfirmarCommand validates, calls the service with the current Praca, shows any returned message
 * and closes the popup on success. CancelarCommand only closes the popup. Both commands use IsBusy
 * to ignore taps while one is already running.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Base;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.Resources;

namespace Melnoza.BrinoTra.Application.ViewModel.Login
{
    public class RecuperarSenhaViewModel : BaseLoginViewModel
    {
        #region Public Properties

        public string Email
        {
            get => email;
            set
            {
                // An ordinal match skips the change notification, so re-setting the same text does
                // not refresh bound views.
                if (string.Equals(email, value, StringComparison.Ordinal))
                    return;
                email = value;
                OnPropertyChanged("Email");
            }
        }
        private string email;

        public string EmailErro
        {
            get => emailErro;
            set
            {
                if (string.Equals(emailErro, value, StringComparison.Ordinal))
                    return;
                emailErro = value;
                OnPropertyChanged(nameof(EmailErro));
            }
        }

        private string emailErro;

        #endregion

        #region Data Members

        IUsuarioServices _usuarioServices;

        #endregion

        #region Constructors

        public RecuperarSenhaViewModel()
        {
            // Resolution runs on a pool task and Wait blocks the constructor until both fields are
            // set. A resolve failure comes out of Wait as an AggregateException.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
            }).Wait();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// EmailErro is cleared first so an earlier error does not linger. For example, Email "   "
        /// is whitespace, so EmailErro is set and the method returns false.
        /// </summary>
        private bool ValidarFormulario()
        {
            EmailErro = string.Empty;

            if (string.IsNullOrEmpty(Email) || string.IsNullOrWhiteSpace(Email))
            {
                EmailErro = "Preencha o Email.";
            }

            return 
                string.IsNullOrEmpty(EmailErro) 
                && string.IsNullOrWhiteSpace(EmailErro);
        }

        private async Task<EsqueciSenhaDTO> RecuperarSenha()
        {
            // GlobalResources.Current.Praca must already be set, since its host and
            // RawDescriptografado go with the Email.
            return await _usuarioServices.EsqueciSenha(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Email);
        }
        #endregion

        #region CancelarCommand
        private System.Windows.Input.ICommand _cancelarCommand;
        public System.Windows.Input.ICommand CancelarCommand =>
            _cancelarCommand ?? (_cancelarCommand = new Xamarin.Forms.Command(async () => await ExecuteCancelarCommand()));
        public virtual async Task ExecuteCancelarCommand()
        {
            if (IsBusy) return;
            try
            {
                Busy();
                // The pop is only queued on the main thread, so NotBusy runs before the popup
                // actually closes.
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await base.DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region ConfirmarCommand
        private System.Windows.Input.ICommand _confirmarCommand;
        public System.Windows.Input.ICommand ConfirmarCommand =>
            _confirmarCommand ?? (_confirmarCommand = new Xamarin.Forms.Command(async () => await ExecuteConfirmarCommand()));
        public virtual async Task ExecuteConfirmarCommand()
        {
            if (IsBusy) return;
            try
            {
                // The loading indicator is shown before validation. An invalid form still reaches
                // HideLoading below, and the error stays in EmailErro.
                ShowLoading("Carregando...");

                Busy();
                if (ValidarFormulario())
                {
                    var response = await RecuperarSenha();

                    // Any non-blank message is shown whether or not Sucesso is set. On success,
                    // the alert and the pop are both queued.
                    if (!string.IsNullOrEmpty(response.Mensagem) && !string.IsNullOrWhiteSpace(response.Mensagem))
                    {
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", response.Mensagem, "OK"));
                    }

                    // On failure the popup stays open so the Email can be corrected and confirmed
                    // again.
                    if (response.Sucesso)
                    {
                        Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
                    }
                }
                // This is reached both for an invalid form and after a completed call, so
                // HideLoading can run twice when a message was shown.
                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                // Only AppException is handled. Loading and busy are cleared before the alert so
                // the commands work again.
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await base.DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion
    }
}
