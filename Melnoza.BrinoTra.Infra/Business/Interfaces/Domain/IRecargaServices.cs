/*
 * Declares top-up and card-service operations: listing orders, saving a top-up order, requesting
 * first and second copies and card blocks with their fees, listing allowed cards and restriction
 * reasons, confirming payment, statements, photo storage and checks, service values and several
 * parameter queries. Most calls take a base URL and a PracaSegurancaDTO; SalvarPedidoBoletoLocal
 * and verificarFoto take neither.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IRecargaServices
    {
        /// <summary>
        /// statusPedidos is a params array, so callers may list any number of statuses, including
        /// none. pedidoId defaults to null here but has no default in ListarTodosPedidos.
        /// </summary>
        Task<IEnumerable<PedidoDTO>> ListarPedidosRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId = null, params StatusPedidoRecargaEnum[] statusPedidos);

        Task<IEnumerable<PedidoDTO>> ListarTodosPedidos(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId, params StatusPedidoRecargaEnum[] statusPedidos);

        Task<CMMVendaDTO> CMMMaximo(string urlBase, PracaSegurancaDTO pracaSeguranca, int tipId, int carId);

        /// <summary>
        /// Besides the value, it takes the fee, an int operacaoTaxa, a quantity and a scheduling
        /// DateTime.
        /// </summary>
        Task<SalvarPedidoDTO> SalvarPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string usuarioTransporteId, int tipoCartao, int categoriaCartao, double valor, double taxa, int operacaoTaxa, int quantidade, DateTime dataAgendamento, FormaPagamentoEnum formaPagamento);

        /// <summary>
        /// Unlike SalvarPedido, the user id here is an int. The order type, payment form and order
        /// status are passed as enums whose parameter names match their type names.
        /// </summary>
        Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema, int orgId, int id, double valorServico, double taxa, int operacaoTaxa, TipoPedidoEnum TipoPedido, FormaPagamentoEnum FormaPagamentoEnum, StatusPedidoEnum StatusPedidoEnum);

        /// <summary>
        /// Second-copy and block requests take the payment form as an int rather than
        /// FormaPagamentoEnum.
        /// </summary>
        Task<SolicitarSegundaViaDTO> SolicitarSegundaVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema, int orgId, int id, int idRestricao, double valorServico, double taxa, int operacaoTaxa, int formaPagamento, string cpf);

        Task<SolicitarBloqueioCartaoDTO> SolicitarBloqueioCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuarioId, int usuarioSistema, int carId, int idRestricao, string descricaoRestricao, double valorServico, double taxa, int operacaoTaxa, int formaPagamento);

        Task<ICollection<CartoesPermitidosParaPrimeiraViaDTO>> CartoesPermitidosParaPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<ICollection<MotivosRestricoesCartoesDTO>> MotivosRestricoesCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// The order id is an int here, while the listing methods take it as a string.
        /// </summary>
        Task<ConfirmarPagamentoRecargaDTO> ConfirmarPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, int pedidoId, string tokenPagamento);

        Task SalvarPedidoBoletoLocal(string pedidoId, string urlBoleto);

        Task<IEnumerable<ExtratoUsuarioDTO>> ExtratoUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, params StatusExtratoUsuarioEnum[] origem);

        /// <summary>
        /// The photo calls are keyed on a long pesId. consultarPesId below takes a long usuId and
        /// returns a PesIdDTO.
        /// </summary>
        Task<FotoDTO> salvarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long pesId, byte[] foto);

        Task<FotoDTO> buscarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long pesId);

        Task<PesIdDTO> consultarPesId(string urlBase, PracaSegurancaDTO pracaSeguranca, long usuId);

        Task<ValorServicoDTO> ValorServico(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido);

        Task<bool> ListaFrequente(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId);

        Task<ConsumerParameterDTO> ParamListaDeFrequentes(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<CobrancaDTO> buscarCobrancaDoPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, long pedidoId);

        Task<ConsumerParameterDTO> VerificarAreaPrioritaria(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<StatusPrimeiraViaDTO> VerificarStatusPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuId, string itemPedidoId);

        /// <summary>
        /// Takes a base64 photo string and no connection data, and returns a string.
        /// </summary>
        Task<string> verificarFoto(string photoBase64);
    }
}
