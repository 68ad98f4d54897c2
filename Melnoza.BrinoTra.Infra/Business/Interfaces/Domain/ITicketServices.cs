/*
 * Declares the domain ticket contract: querying orders and statements for bus and Barcas tickets,
 * fetching line fares, placing and refunding orders, generating and storing issued tickets,
 * computing validity, expiry and cart totals, and rescheduling. Remote calls take a base URL and a
 * PracaSegurancaDTO. The synchronous members, the favourite-line method and the saved-ticket
 * methods work without them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface ITicketServices
    {
        /// <summary>
        /// The order queries take a vencidos flag and a params array of StatusPedidoTicketEnum, so
        /// any number of statuses, including none, may be passed.
        /// </summary>
        Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsAguardandoAtendimento(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, bool vencidos, params StatusPedidoTicketEnum[] statusPedidos);

        Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsOnibus(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, bool vencidos, params StatusPedidoTicketEnum[] statusPedidos);

        Task<PedidoTicketBarcasDTO> ConsultarPedidoTicketsBarcas(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string ticketId);

        /// <summary>
        /// The Barcas list and statement variants also take a nullable tipoCartaoHoraMarcada.
        /// </summary>
        Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTicketsBarcas(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, int? tipoCartaoHoraMarcada, bool vencidos, params StatusPedidoTicketEnum[] statusPedidos);

        Task<VeiculoPlacaDTO> ConsultarVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string placa);

        Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTicketsOnibus(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId);

        Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTicketsBarcas(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, int? tipoCartaoHoraMarcada);

        /// <summary>
        /// Unlike the fare lookups in ITicketRestService, these take a usuarioId.
        /// </summary>
        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha = null);

        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasBarcas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha = null, int? tipoCartao = null);

        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasPorTipo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string linha, string tipoCartao);

        /// <summary>
        /// Saves a favourite line for a user without any URL or security data.
        /// </summary>
        Task SalvarLinhaFavorita(string usuarioId, LinhaTarifaDTO linha);

        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento);

        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketAvulso(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoCartaoAvulso);

        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketHoraMarcada(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, ViagemDTO viagem, VeiculoPlacaDTO veiculoPlaca, TarifaBarcasDTO tarifaVeiculo, TarifaBarcasDTO tarifaPassageiro, int tipoCartaoHoraMarcada, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoTicketHoraMarcada);

        Task<RessarcimentoTicketDTO> SolicitarRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string ticketId, MotivoRessarcimentoEnum motivo);

        Task<RessarcimentoDTO> DiasRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// Computes the value without fee from a line fare, a quantity and a quantidadeLimite. It
        /// is asynchronous even though it takes no connection data.
        /// </summary>
        Task<double> CalcularValorPedidoTicketSemTaxa(LinhaTarifaDTO linhaTarifa, int quantidade, int quantidadeLimite);

        /// <summary>
        /// Builds a ValidadeTicketHoraMarcadaDTO synchronously from an order, a trip and a line.
        /// The two checks below consume that DTO.
        /// </summary>
        ValidadeTicketHoraMarcadaDTO CalcularValidadeTicketHoraMarcada(PedidoTicketBarcasDTO pedido, PedidoBarcasTripDTO viagem, LinhaTarifaDTO linha);

        bool ValidarTicketHoraMarcadaEstaPeriodoUtilizacao(ValidadeTicketHoraMarcadaDTO validadeTicketHoraMarcada);

        bool ValidarTicketHoraMarcadaExpirado(ValidadeTicketHoraMarcadaDTO validadeTicketHoraMarcada);

        Task<GerarTicketDTO> GerarTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int tipoCartaoId, string transactionId);

        Task<GerarTicketDTO> GerarTicketRefund(string urlBase, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int tipoCartaoId, string transactionId);

        Task<ReemitirTicketDTO> ReemitirTicket(string urlBase, PracaSegurancaDTO pracaSeguranca, string ticketId, string transactionId);

        /// <summary>
        /// Both expiry methods take a CultureInfo and the ValidarTicketExpirado overloads take an
        /// IFormatProvider, so the caller chooses the culture used.
        /// </summary>
        Task<TimeSpan> ObterTempoExpiracaoTicket(TicketDTO ticket, CultureInfo culture);

        Task<TimeSpan> ObterTempoExpiracaoTicketHoraMarcada(TicketDTO ticket, CultureInfo culture);

        Task<IEnumerable<TicketGeradoDTO>> GerarTicketsPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        /// <summary>
        /// Stores a collection of generated tickets under an order id. ObterTicketPedido takes the
        /// same order id plus an item id.
        /// </summary>
        Task SalvarTicketsPedido(string pedidoId, ICollection<TicketGeradoDTO> tickets);

        Task<TicketGeradoDTO> ObterTicketPedido(string pedidoId, string itemPedidoId);

        /// <summary>
        /// Computes a cart synchronously from the model, the make, the passenger count, both fares
        /// and a product, all passed as DTOs.
        /// </summary>
        CarrinhoCompraBarcasDTO CalcularCarrinhoComprasHoraMarcada(ModeloVeiculoDTO modelo, MarcaVeiculoDTO marca, int quantidadePassageiros, TarifaBarcasDTO tarifaVeiculo, TarifaBarcasDTO tarifaPassageiro, ProdutoBarcasDTO produtoBarcas);

        /// <summary>
        /// Builds the cart from the order and its vehicle items, with primeiroReagendamento
        /// supplied by the caller as a flag.
        /// </summary>
        CarrinhoCompraBarcasDTO MontarCarrinhoPedidoHoraMarcadaVeiculo(PedidoTicketBarcasDTO pedido, ItensPedidoTicketVeiculoDTO itensPedido, bool primeiroReagendamento);

        /// <summary>
        /// There are two ValidarTicketExpirado overloads: this one takes the current time
        /// explicitly, and the one further down omits it.
        /// </summary>
        bool ValidarTicketExpirado(DateTime ticketExpirationDate, DateTime dataHoraAtual, IFormatProvider culture);

        Task<bool> AdicionarPagamentoPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int formaPagamento, double valor);

        /// <summary>
        /// These status changes take only an order id and no status argument, whereas
        /// AlterarStatusItemPedido takes the status as a string.
        /// </summary>
        Task<AlterarStatusDTO> AlterarStatusPedidoAguardandoAtendimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        Task<AlterarStatusDTO> AlterarStatusPedidoRessarcimentoEfetivado(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        Task<ICollection<DataReagendamentoDTO>> ConsultarCalendarioReagendamento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        /// <summary>
        /// Filters the trips synchronously against the reschedule dates and the order date.
        /// </summary>
        ICollection<ViagemDTO> FiltrarViagensParaReagendamento(ICollection<ViagemDTO> viagens, ICollection<DataReagendamentoDTO> datasReagendamento, DateTime dataPedido);

        Task<ItensPedidoTicketVeiculoDTO> ConsultarItensPedidoParaVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        /// <summary>
        /// The item status is an enum here, while the REST counterpart takes an int.
        /// </summary>
        Task<AdicionarProdutoDTO> AdicionarProdutoPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, StatusItemPedidoTicketEnum statusItemPedido, string produtoId, double valor);

        /// <summary>
        /// Takes the whole order and trip DTOs, where the REST counterpart takes a pedidoId string
        /// and an int viagemId.
        /// </summary>
        Task<bool> ReagendarPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, PedidoTicketBarcasDTO pedido, ViagemDTO viagem);

        /// <summary>
        /// A synchronous check on an order and a boarding DateTime.
        /// </summary>
        bool PodeReagendarPedidoHoraMarcada(PedidoTicketBarcasDTO pedidoTicket, DateTime dataHoraEmbarque);

        Task<string> DataHoraAtual(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        bool ValidarTicketExpirado(DateTime ticketExpirationDate, IFormatProvider culture);

        Task<RessarcimentoDTO> DiasParaAnaliseRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        Task<AlterarStatusDTO> AlterarStatusItemPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string status);

        /// <summary>
        /// An overload of the bus order with a trailing long itemPedidoRessarcimento.
        /// </summary>
        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, long itemPedidoRessarcimento);
    }
}
