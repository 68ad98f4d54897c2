/*
 * Declares the REST contract for ticket orders: querying orders, statements and line fares,
 * issuing and reissuing tickets, placing bus, single-trip and scheduled orders, refunds, payments,
 * status changes and rescheduling. Every call takes a base URL and a PracaSegurancaDTO first, so
 * callers supply the target server and security data on each request rather than through shared
 * state. Two operations appear as overloads that differ only in their trailing parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface ITicketRestService
    {
        /// <summary>
        /// pedidoId and ticketId default to empty strings, not null, so a caller that omits them
        /// passes "". refund and tipoTransporte have no default.
        /// </summary>
        Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTickets(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, bool refund, string tipoTransporte, string pedidoId = "", string ticketId = "");

        Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTickets(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string tipoTransporte);

        /// <summary>
        /// Three overloads filter line fares by line, by card type, or by both, and each filter
        /// defaults to null.
        /// </summary>
        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha = null);

        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, int? tipoCartao = null);

        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha = null, int? tipoCartao = null);

        /// <summary>
        /// Takes both filters as required strings, including the card type, unlike the int? used by
        /// the overloads above.
        /// </summary>
        Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasPorTipo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linhas, string tipoCartao);

        Task<VeiculoPlacaDTO> ConsultarVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string placa);

        /// <summary>
        /// GerarTicket and GerarTicketRefund share one parameter list, so the caller picks the
        /// operation by method, and each request carries its own transactionId.
        /// </summary>
        Task<GerarTicketDTO> GerarTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int idTipoCartao, string transactionId);

        Task<GerarTicketDTO> GerarTicketRefund(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int idTipoCartao, string transactionId);

        Task<ReemitirTicketDTO> ReemitirTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string ticketId, string transactionId);

        Task<IEnumerable<TicketGeradoDTO>> GerarTicketsPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        /// <summary>
        /// The bus order is declared again at the end of the interface with an extra long
        /// itemPedidoRessarcimento, so implementers must supply both overloads.
        /// </summary>
        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento);

        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketAvulso(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoCartaoAvulso);

        /// <summary>
        /// Scheduled orders carry the trip, the vehicle plate and separate vehicle and passenger
        /// fares. The card type and ticket type are passed as ints, while the payment form uses
        /// FormaPagamentoEnum.
        /// </summary>
        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketHoraMarcada(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, ViagemDTO viagem, VeiculoPlacaDTO veiculoPlaca, TarifaBarcasDTO tarifaVeiculo, TarifaBarcasDTO tarifaPassageiro, int tipoCartaoHoraMarcada, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoTicketHoraMarcada);

        Task<RessarcimentoTicketDTO> SolicitarRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string ticketId, MotivoRessarcimentoEnum motivo);

        Task<RessarcimentoDTO> DiasRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        Task<RessarcimentoDTO> DiasParaAnaliseRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// Here the payment form is a plain int, unlike the FormaPagamentoEnum taken by the order
        /// requests.
        /// </summary>
        Task<bool> AdicionarPagamentoPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int formaPagamento, double valor);

        /// <summary>
        /// Takes the status as a string. AlterarStatusPedidoRessarcimentoEfetivado and
        /// AlterarStatusItemPedido below share this exact parameter list.
        /// </summary>
        Task<AlterarStatusDTO> AlterarStatusPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido);

        Task<ICollection<DataReagendamentoDTO>> ConsultarCalendarioReagendamento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        Task<ItensPedidoTicketVeiculoDTO> ConsultarItensPedidoParaVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId);

        Task<bool> ReagendarPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId, int viagemId);

        Task<AdicionarProdutoDTO> AdicionarProdutoPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int statusItemPedido, string produtoId, double valor);

        /// <summary>
        /// Returns the current date and time as a string, so parsing is left to the caller.
        /// </summary>
        Task<string> DataHoraAtual(string baseUrl, PracaSegurancaDTO pracaSeguranca);

        Task<AlterarStatusDTO> AlterarStatusPedidoRessarcimentoEfetivado(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido);

        Task<AlterarStatusDTO> AlterarStatusItemPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido);

        Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, long itemPedidoRessarcimento);
    }
}
