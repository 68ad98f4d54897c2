/*
 * View model for a popup that renames a card. The constructor resolves navigation and the card
 * services from the IoC container, keeps the parent card list view model and starts the editable
 * name at the card's current name. Confirming sends the card's user id, serial number and the new
 * name to the card service. On success it shows a success alert, closes the popup and refreshes
 * the parent list; on a false result it shows a retry alert. Cancelling clears the name and closes
 * the popup, and both commands do nothing while IsBusy is set, so repeated taps are ignored.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using Autofac;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class NomearCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;

        protected ICartaoServices _cartaoServices;


        private CartaoDTO _cartao;

        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                // Assigning the same object, as judged by Equals, raises no notification, so
                // bindings are not refreshed for nothing.
                if (Equals(_cartao, value))
                    return;
                
                _cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        private string _nomeCartao;

        public string NomeCartao
        {
            get => _nomeCartao;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // new name and notifies the view.
                if (string.Equals(_nomeCartao, value, StringComparison.Ordinal))
                    return;
                
                _nomeCartao = value;
                OnPropertyChanged(nameof(NomeCartao));
            }
        }

        /// <summary>
        /// Parent list whose RefreshCommand runs after a successful rename, so the new name shows
        /// there.
        /// </summary>
        private CartoesViewModel _cartoesViewModel;

        public NomearCartaoViewModel(CartoesViewModel cartoesViewModel, CartaoDTO cartao)
        {
            // Wait blocks the constructor until all three services are assigned, so every later
            // member can use them.
            Task.Run(() =>
            {
                this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
            }).Wait();
            _cartoesViewModel = cartoesViewModel;
            Cartao = cartao;
            // Cartao must not be null here.
            NomeCartao = Cartao.Nome;
        }

        /// <summary>
        /// Returns the service's result unchanged; an AppException passes on to the calling
        /// command, which shows its message.
        /// </summary>
        private async Task<Boolean> NomearCartao()
        {
            try
            {
                return await _cartaoServices.NomearCartao(Cartao.UsuarioId, Cartao.NumeroSerieCartao, NomeCartao);
            }
            catch (AppException ex)
            {
                throw ex;
            }
        }

        #region Commands

        private ICommand _cancelarCommand;

        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));

        public virtual async Task ExecuteCancelarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                NomeCartao = string.Empty;
                // Closing the popup is only queued on the main thread and not awaited, so the
                // loading indicator and busy flag are cleared right after queuing.
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        private ICommand _confirmarCartaoCommand;

        public ICommand ConfirmarCartaoCommand => _confirmarCartaoCommand ?? (_confirmarCartaoCommand = new Command(async () => await ExecuteConfirmarCartaoCommand()));

        public virtual async Task ExecuteConfirmarCartaoCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // A false result leaves the popup open with an alert, so the user can try again
                // with the same name.
                if (await NomearCartao())
                {
                    HideLoading();
                    base.DisplaySuccessAlert("Sucesso!", "O cartão foi renomeado com sucesso!");
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PopPopupAsync());
                    // Runs the parent's refresh with a null parameter.
                    _cartoesViewModel.RefreshCommand.Execute(null);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", "Houve um problema, tente novamente.", "OK"));
                }

                HideLoading();
                NotBusy();
            }

            catch (AppException ex)
            {
                // Clears loading and busy state before the error alert, so the confirm command
                // works again afterwards.
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }

        #endregion Commands

    }
}
