/*
 * Backs the detail screen for one statement entry. The constructor resolves the services and keeps
 * the entry. Inicializar then loads the full order by the entry's ticket id, its first trip's
 * boarding time and optional expiry, the vehicle items by order id, and finally the cart built
 * from both. Each step uses data set by the previous one, so the calls must stay in this order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class ExtratoDetalheTicketViewModel : Infra.Navigation.ViewModel.NavigationViewModel
    {
        /// <summary>
        /// Resolved in the constructor; all three load steps call it.
        /// </summary>
        protected ITicketServices _ticketServices;

        PedidoTicketBarcasDTO _pedidoTicket;
        public PedidoTicketBarcasDTO PedidoTicket
        {
            get { return _pedidoTicket; }
            set
            {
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

        /// <summary>
        /// Stays at default(DateTime) when the order item has no expiration date.
        /// </summary>
        DateTime _dataHoraValidade;
        public DateTime DataHoraValidade
        {
            get { return _dataHoraValidade; }
            set
            {
                if (Equals(_dataHoraValidade, value))
                {
                    return;
                }
                _dataHoraValidade = value;
                OnPropertyChanged(nameof(DataHoraValidade));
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

        /// <summary>
        /// Private wrapper over the entry passed to the constructor; its PropertyChanged uses the
        /// private name, so only code listening for that name sees it.
        /// </summary>
        ItemExtratoTicketDTO _itemExtratoValor;
        private ItemExtratoTicketDTO _itemExtrato
        {
            get { return _itemExtratoValor; }
            set
            {
                if (Equals(_itemExtratoValor, value))
                {
                    return;
                }
                _itemExtratoValor = value;
                OnPropertyChanged(nameof(_itemExtrato));
            }
        }

        public ExtratoDetalheTicketViewModel(ItemExtratoTicketDTO itemExtrato)
        {
            Title = "Extrato - Detalhe";

            // Services are resolved on a pool thread and awaited synchronously, so they exist
            // before the entry is stored and before Inicializar can run.
            Task.Run(() =>
            {
                NavigationService = Autofac.ResolutionExtensions.Resolve<Infra.Application.Navigation.INavigationService>(IoCContainer.Container);
                _ticketServices = Autofac.ResolutionExtensions.Resolve<ITicketServices>(IoCContainer.Container);
            }).Wait();
            _itemExtrato = itemExtrato;
        }

        /// <summary>
        /// On success, loading and busy state are cleared and SetHasRecords is called. An
        /// AppException shows an alert on the main thread and then pops the page. Any other
        /// exception clears the overlay and busy state and is rethrown with its original stack
        /// trace.
        /// </summary>
        public async Task Inicializar()
        {

            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                await CarregarPedidoTicket();
                await CarregarItensPedido();
                CarregarCarrinhoPedido();

                NotBusy();
                HideLoading();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();

                NotBusy();

                Device.BeginInvokeOnMainThread(async () => { await DisplayAlertAsync("Atenção!", ex.Message, "OK"); await NavigationService.PopAsync(); });
            }
            catch (Exception)
            {
                HideLoading();

                NotBusy();

                throw;
            }
        }

        private async Task CarregarPedidoTicket()
        {
            try
            {
                // The whole order is fetched by the statement entry's ticket id. The two later
                // steps read PedidoTicket, so this must complete first.
                this.PedidoTicket = await this._ticketServices.ConsultarPedidoTicketsBarcas(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado,
                    GlobalResources.Current.Usuario.usuarioId,
                    this._itemExtrato.ticketId);
                // Takes the first trip. If the list is empty, Viagem is null and reading tripTime
                // on the next line throws.
                this.Viagem = this.PedidoTicket.trip.FirstOrDefault();
                this.DataHoraEmbarque = this.Viagem.tripTime.UTCToLocalTime();
                // The expiry is optional on the item; it is converted from UTC to local time only
                // when present.
                if (this.PedidoTicket.ItemPedidoTicket.ticketExpirationDate.HasValue)
                    this.DataHoraValidade = this.PedidoTicket.ItemPedidoTicket.ticketExpirationDate.Value.UTCToLocalTime();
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
                // Items are looked up by the id of the order fetched in CarregarPedidoTicket.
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
                // Same cart construction as the ticket detail screen, using the order and items
                // loaded above.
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
    }
}
