/*
 * Backs a ticket detail screen: the constructor stores the order, the ticket-type flags and its
 * first trip, and resolves the navigation and ticket services. Inicializar must then be awaited
 * before the commands are used. It fills the validity window, boarding time and rebooking flag,
 * then the vehicle order items, then the cart built from the order and those items. UsarCommand
 * checks the validity window and, if allowed, obtains the ticket image and opens the usage screen.
 * ReagendarCommand opens the rebooking rules popup with the loaded items. Every entry point
 * returns at once while IsBusy is set, so overlapping taps are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Bindable state for one order; each setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    public class DetalheTicketViewModel : Infra.Navigation.ViewModel.NavigationViewModel
    {
        /// <summary>
        /// Resolved in the constructor; every load and command goes through this instance.
        /// </summary>
        protected ITicketServices _ticketServices;

        PedidoTicketBarcasDTO _pedidoTicket;
        public PedidoTicketBarcasDTO PedidoTicket
        {
            get { return _pedidoTicket; }
            set
            {
                // The static object.Equals returns true for the same reference or equal values, or
                // when both are null, so rebinding the same value raises no event.
                if (Equals(_pedidoTicket, value))
                {
                    return;
                }
                _pedidoTicket = value;
                OnPropertyChanged(nameof(PedidoTicket));
            }
        }

        PedidoBarcasTripDTO _viagem;
        public PedidoBarcasTripDTO Viagem
        {
            get { return _viagem; }
            set
            {
                if (Equals(_viagem, value))
                {
                    return;
                }
                _viagem = value;
                OnPropertyChanged(nameof(Viagem));
            }
        }

        DateTime _dataHoraEmbarque;
        public DateTime DataHoraEmbarque
        {
            get { return _dataHoraEmbarque; }
            set
            {
                if (Equals(_dataHoraEmbarque, value))
                {
                    return;
                }
                _dataHoraEmbarque = value;
                OnPropertyChanged(nameof(DataHoraEmbarque));
            }
        }

        ValidadeTicketHoraMarcadaDTO _validadeTicketHoraMarcada;
        public ValidadeTicketHoraMarcadaDTO ValidadeTicketHoraMarcada
        {
            get { return _validadeTicketHoraMarcada; }
            set
            {
                if (Equals(_validadeTicketHoraMarcada, value))
                {
                    return;
                }
                _validadeTicketHoraMarcada = value;
                OnPropertyChanged(nameof(ValidadeTicketHoraMarcada));
            }
        }

        ItensPedidoTicketVeiculoDTO _itensPedido;
        public ItensPedidoTicketVeiculoDTO ItensPedido
        {
            get { return _itensPedido; }
            set
            {
                if (Equals(_itensPedido, value))
                {
                    return;
                }
                _itensPedido = value;
                OnPropertyChanged(nameof(ItensPedido));
            }
        }

        CarrinhoCompraBarcasDTO _carrinhoCompra;
        public CarrinhoCompraBarcasDTO CarrinhoCompra
        {
            get { return _carrinhoCompra; }
            set
            {
                if (Equals(_carrinhoCompra, value))
                {
                    return;
                }
                _carrinhoCompra = value;
                OnPropertyChanged(nameof(CarrinhoCompra));
            }
        }

        bool _isBarca;
        public bool IsBarca
        {
            get { return _isBarca; }
            set
            {
                if (_isBarca == value)
                {
                    return;
                }
                _isBarca = value;
                OnPropertyChanged(nameof(IsBarca));
            }
        }

        bool _isAvulso;
        public bool IsAvulso
        {
            get { return _isAvulso; }
            set
            {
                if (_isAvulso == value)
                {
                    return;
                }
                _isAvulso = value;
                // IsNotAvulso is computed from this field and has no setter, so its change has to
                // be announced here for bindings to refresh.
                OnPropertyChanged(nameof(IsNotAvulso));
                OnPropertyChanged(nameof(IsAvulso));
            }
        }
        /// <summary>
        /// Read-only inverse that lets the view bind visibility without a converter.
        /// </summary>
        public bool IsNotAvulso => !IsAvulso;

        bool _isHoraMarcada;
        public bool IsHoraMarcada
        {
            get { return _isHoraMarcada; }
            set
            {
                if (_isHoraMarcada == value)
                {
                    return;
                }
                _isHoraMarcada = value;
                // Same pattern as IsAvulso: the computed inverse is announced before the property
                // itself.
                OnPropertyChanged(nameof(IsNotHoraMarcada));
                OnPropertyChanged(nameof(IsHoraMarcada));
            }
        }
        public bool IsNotHoraMarcada => !IsHoraMarcada;

        bool _isFilaVirtual;
        public bool IsFilaVirtual
        {
            get { return _isFilaVirtual; }
            set
            {
                if (_isFilaVirtual == value)
                {
                    return;
                }
                _isFilaVirtual = value;
                // Same pattern: IsNotFilaVirtual depends on this field and is refreshed here.
                OnPropertyChanged(nameof(IsNotFilaVirtual));
                OnPropertyChanged(nameof(IsFilaVirtual));
            }
        }
        public bool IsNotFilaVirtual => !IsFilaVirtual;

        bool _podeReagendar;
        public bool PodeReagendar
        {
            get { return _podeReagendar; }
            set
            {
                if (_podeReagendar == value)
                {
                    return;
                }
                _podeReagendar = value;
                OnPropertyChanged(nameof(PodeReagendar));
            }
        }

        /// <summary>
        /// pedidoTicket and its trip list must be non-null here. If the trip list is empty, Viagem
        /// becomes null, and CarregarDetalhesTicket later fails when it reads tripTime.
        /// </summary>
        public DetalheTicketViewModel(PedidoTicketBarcasDTO pedidoTicket, bool barca, bool avulso, bool horaMarcada, bool filaVirtual)
        {
            IsBarca = barca;
            IsAvulso = avulso;
            IsHoraMarcada = horaMarcada;
            IsFilaVirtual = filaVirtual;

            Title = "Detalhe do Ticket";

            // The services are resolved on a pool thread, and the constructor blocks until that
            // finishes, so both are set before any other member runs.
            Task.Run(() =>
            {
                NavigationService = Autofac.ResolutionExtensions.Resolve<Infra.Application.Navigation.INavigationService>(IoCContainer.Container);
                _ticketServices = Autofac.ResolutionExtensions.Resolve<ITicketServices>(IoCContainer.Container);
            }).Wait();

            // Assigned after resolution; Viagem takes the first trip of the order, or null if
            // there is none.
            PedidoTicket = pedidoTicket;
            Viagem = PedidoTicket.trip.FirstOrDefault();
        }

        /// <summary>
        /// Load order matters. CarregarDetalhesTicket sets Viagem-based times and the validity
        /// window, and the cart needs ItensPedido from the second step. Only AppException is
        /// handled here; any other exception propagates to the caller.
        /// </summary>
        public async Task Inicializar()
        {

            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                // Awaited in sequence because CarregarCarrinhoPedido reads ItensPedido.
                await CarregarDetalhesTicket();
                await CarregarItensPedido();
                CarregarCarrinhoPedido();

                HideLoading();

                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                // On the main thread the alert is shown first; after it is dismissed, the page is
                // popped, so the user leaves a screen that could not load.
                Device.BeginInvokeOnMainThread(async () => { await DisplayAlertAsync("Atenção!", ex.Message, "OK"); await NavigationService.PopAsync(); });
            }
        }

        private async Task CarregarDetalhesTicket()
        {
            try
            {
                // Fare lines are queried by service host, decrypted plaza value, user id, the
                // item's line code and its card type id.
                IEnumerable<LinhaTarifaDTO> linhasTarifas = await this._ticketServices.ConsultarLinhasTarifasBarcas(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    this.PedidoTicket.ItemPedidoTicket.line.code,
                    this.PedidoTicket.ItemPedidoTicket.cardType.id);
                // The validity window is computed only for boat orders booked at a set time,
                // vehicle or pedestrian. For any other order, ValidadeTicketHoraMarcada stays
                // null. The first fare line, or null when none came back, is passed to the
                // calculation.
                if (this.PedidoTicket.IsBarcas)
                {
                    if (this.PedidoTicket.IsHoraMarcadaVeiculo || this.PedidoTicket.IsHoraMarcadaPedestre)
                    {
                        ValidadeTicketHoraMarcadaDTO validadeTicketHoraMarcada = this._ticketServices.CalcularValidadeTicketHoraMarcada(
                            this.PedidoTicket,
                            this.Viagem,
                            linhasTarifas.FirstOrDefault());
                        // Both limits are converted from UTC to local time into a new DTO. The
                        // later checks and the warning text in ExecuteUsarCommand therefore work
                        // with local times.
                        this.ValidadeTicketHoraMarcada = new ValidadeTicketHoraMarcadaDTO {
                            DataMinima = validadeTicketHoraMarcada.DataMinima.UTCToLocalTime(),
                            DataMaxima = validadeTicketHoraMarcada.DataMaxima.UTCToLocalTime()
                        };
                    }
                }
                // Runs for every order type, so Viagem must be non-null. The rebooking check
                // receives this local boarding time.
                this.DataHoraEmbarque = this.Viagem.tripTime.UTCToLocalTime();
                this.PodeReagendar = this._ticketServices.PodeReagendarPedidoHoraMarcada(this.PedidoTicket, this.DataHoraEmbarque);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task CarregarItensPedido()
        {
            try
            {
                // Vehicle items are looked up by order id, using the same host and plaza values as
                // the fare query.
                this.ItensPedido = await this._ticketServices.ConsultarItensPedidoParaVeiculo(
                   GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                   GlobalResources.Current.Praca.RawDescriptografado,
                   PedidoTicket.id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void CarregarCarrinhoPedido()
        {
            try
            {
                // The cart is built from the order and the items loaded just before; ItensPedido
                // may still be whatever the service returned, including null.
                this.CarrinhoCompra = this._ticketServices.MontarCarrinhoPedidoHoraMarcadaVeiculo(
                    this.PedidoTicket,
                    this.ItensPedido,
                    false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtains the ticket to display. It first asks for an already generated ticket by order id
        /// and item id. Only when that returns null does it reissue by ticket id and transaction
        /// id. Both paths copy the same fields and attach this page's local validity window and
        /// boarding time.
        /// </summary>
        private async Task<TicketDTO> EmitirTicket()
        {
            try
            {
                TicketGeradoDTO ticketGerado = await this._ticketServices.ObterTicketPedido(
                    this.PedidoTicket.id,
                    this.PedidoTicket.ItemPedidoTicket.id.ToString());
                // A null result is the only trigger for reissuing; an exception from the lookup
                // skips reissue and propagates.
                if (ticketGerado == null)
                {
                    ReemitirTicketDTO ticketReemitido = await this._ticketServices.ReemitirTicket(
                        GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                        GlobalResources.Current.Praca.RawDescriptografado,
                        this.PedidoTicket.ItemPedidoTicket.ticketId.ToString(),
                        this.PedidoTicket.transactionId);
                    return new TicketDTO {
                        Id = ticketReemitido.id,
                        ExpirationDate = ticketReemitido.expirationDate,
                        Frame = ticketReemitido.frame,
                        imageBase64 = ticketReemitido.imageBase64,
                        ValidadeTicketHoraMarcada = this.ValidadeTicketHoraMarcada,
                        DataHoraEmbarqueHoraMarcada = this.DataHoraEmbarque,
                        issueDate = ticketReemitido.issueDate
                    };
                }
                return new TicketDTO {
                    Id = ticketGerado.id,
                    ExpirationDate = ticketGerado.expirationDate,
                    Frame = ticketGerado.frame,
                    imageBase64 = ticketGerado.imageBase64,
                    ValidadeTicketHoraMarcada = this.ValidadeTicketHoraMarcada,
                    DataHoraEmbarqueHoraMarcada = this.DataHoraEmbarque,
                    issueDate = ticketGerado.issueDate
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region UsarCommand

        ICommand _usarCommand;
        /// <summary>
        /// The command is created on first read and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public ICommand UsarCommand => _usarCommand ?? (_usarCommand = new Command(async () => await ExecuteUsarCommand()));

        /// <summary>
        /// Acts only for boat orders booked at a set time; for other orders it just shows and hides
        /// the loading overlay. A true result from ValidarTicketHoraMarcadaExpirado lets the flow
        /// continue, and a false one shows the expired error. When the time is outside the usage
        /// period, a warning lists both local limits in dd/MM/yyyy HH:mm format. Otherwise the
        /// ticket is emitted and the usage screen opened. Relies on Inicializar having set
        /// ValidadeTicketHoraMarcada.
        /// </summary>
        public virtual async Task ExecuteUsarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (this.PedidoTicket.IsBarcas)
                {
                    if (this.PedidoTicket.IsHoraMarcadaVeiculo || this.PedidoTicket.IsHoraMarcadaPedestre)
                    {
                        if (this._ticketServices.ValidarTicketHoraMarcadaExpirado(this.ValidadeTicketHoraMarcada))
                        {
                            if (!this._ticketServices.ValidarTicketHoraMarcadaEstaPeriodoUtilizacao(this.ValidadeTicketHoraMarcada))
                            {
                                DisplayWarningAlert("Atenção", "O prazo de utilização do Ticket é de " + this.ValidadeTicketHoraMarcada.DataMinima.ToString("dd/MM/yyyy HH:mm") + " até " + this.ValidadeTicketHoraMarcada.DataMaxima.ToString("dd/MM/yyyy HH:mm"));
                            }
                            else
                            {
                                TicketDTO ticket = await this.EmitirTicket();
                                // The push is queued on the main thread and not awaited, so
                                // HideLoading and NotBusy run right after it is scheduled.
                                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new UsarTicketViewModel(this.PedidoTicket, ticket)));
                            }
                        }
                        else
                        {
                            DisplayErrorAlert("Atenção!", "O prazo de utilização do Ticket expirou");
                        }
                    }
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                // In the error path the state is reset as on success, and SetHasRecords is also
                // called before the alert.
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region ReagendarCommand

        ICommand _reagendarCommand;
        public ICommand ReagendarCommand => _reagendarCommand ?? (_reagendarCommand = new Command(async () => await ExecuteReagendarCommand()));

        /// <summary>
        /// Opens the rebooking rules popup with the order and ItensPedido. ItensPedido is only
        /// filled by Inicializar, so running this earlier passes null.
        /// </summary>
        public virtual async Task ExecuteReagendarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // The popup push is queued on the main thread and not awaited, so the busy state
                // clears straight away.
                Device.BeginInvokeOnMainThread(async () => await NavigationService.PushPopupAsync(new ReagendarTicketRegrasViewModel(this.PedidoTicket, this.ItensPedido)));

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion

        #region CancelarCommand

        ICommand _cancelarCommand;
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));

        public virtual async Task ExecuteCancelarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                HideLoading();
                NotBusy();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        #endregion
    }
}
