/*
 * Order, card-request, payment-confirmation, statement, photo and parameter calls against a
 * service at urlBase. Every method except verificarFoto takes urlBase and the PracaSegurancaDTO
 * credentials first. Ids travel as strings, ints or longs depending on the method, so a value
 * taken from one result often has to be converted before it is passed to another call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IRecargaRestServices
    {
        Task<IEnumerable<PedidoDTO>> ListarPedidosRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId);

        /// <summary>
        /// Has the same parameter list as ListarPedidosRecarga, and both return PedidoDTO
        /// sequences.
        /// </summary>
        Task<IEnumerable<PedidoDTO>> ListarTodosPedidos(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId);

        Task<CMMVendaDTO> CMMMaximo(string urlBase, PracaSegurancaDTO pracaSeguranca, int tipId, int carId);

        Task<ICollection<CartoesPermitidosParaPrimeiraViaDTO>> CartoesPermitidosParaPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// valor and taxa are doubles passed separately from the int operacaoTaxa and quantidade.
        /// dataAgendamento is a non-nullable DateTime, so a value must always be supplied.
        /// </summary>
        Task<SalvarPedidoDTO> SalvarPedidoRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string usuarioTransporteId, int tipoCartao, int categoriaCartao, double valor, double taxa, int operacaoTaxa, int quantidade, DateTime dataAgendamento, FormaPagamentoEnum formaPagamento);

        Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuId, int UsuarioSistema, int orgId, int id, double ValorServico, double Taxa, int operacaoTaxa, TipoPedidoEnum TipoPedido, FormaPagamentoEnum formaPagamento, StatusPedidoEnum statusPedido);

        /// <summary>
        /// Same parameters and result as SolicitarPrimeiraVia, so the two requests differ only by
        /// which method is called.
        /// </summary>
        Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraViaParaAprovacao(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuId, int UsuarioSistema, int orgId, int id, double ValorServico, double Taxa, int operacaoTaxa, TipoPedidoEnum TipoPedido, FormaPagamentoEnum formaPagamento, StatusPedidoEnum statusPedido);

        /// <summary>
        /// Unlike SolicitarPrimeiraVia, this takes idRestricao and cpf, and passes formaPagamento
        /// as an int rather than FormaPagamentoEnum.
        /// </summary>
        Task<SolicitarSegundaViaDTO> SolicitarSegundaVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuId, int UsuarioSistema, int orgId, int id, int idRestricao, double ValorServico, double Taxa, int operacaoTaxa, int formaPagamento, string cpf);

        /// <summary>
        /// pedidoId is an int here, while the listing methods take it as a string and
        /// buscarCobrancaDoPedido takes it as a long.
        /// </summary>
        Task<ConfirmarPagamentoRecargaDTO> ConfirmarPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, int pedidoId, string tokenPagamento);

        /// <summary>
        /// Takes idRestricao with its descricaoRestricao text; MotivosRestricoesCartoes returns the
        /// MotivosRestricoesCartoesDTO items.
        /// </summary>
        Task<SolicitarBloqueioCartaoDTO> SolicitarBloqueioCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuId, int UsuarioSistema, int carId, int idRestricao, string descricaoRestricao, double ValorServico, double Taxa, int operacaoTaxa, int formaPagamento);

        Task<ICollection<MotivosRestricoesCartoesDTO>> MotivosRestricoesCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<IEnumerable<ExtratoUsuarioDTO>> ExtratoUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string UsuarioId);

        /// <summary>
        /// Sends Foto as raw bytes keyed by a long PesId; consultarPesId returns a PesIdDTO for a
        /// usuId.
        /// </summary>
        Task<FotoDTO> salvarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long PesId, byte[] Foto);

        Task<FotoDTO> buscarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long PesId);

        Task<PesIdDTO> consultarPesId(string urlBase, PracaSegurancaDTO pracaSeguranca, long usuId);

        /// <summary>
        /// Returns a ValorServicoDTO, whose hasValor flag sits beside the double valor.
        /// </summary>
        Task<ValorServicoDTO> ValorServico(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido);

        /// <summary>
        /// Returns a plain bool for the given usuarioId, whereas ParamListaDeFrequentes returns a
        /// ConsumerParameterDTO.
        /// </summary>
        Task<bool> ListaFrequente(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId);

        Task<ConsumerParameterDTO> ParamListaDeFrequentes(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<ICollection<CobrancaDTO>> buscarCobrancaDoPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, long pedidoId);

        /// <summary>
        /// Shares ConsumerParameterDTO as its result type with ParamListaDeFrequentes.
        /// </summary>
        Task<ConsumerParameterDTO> VerificarAreaPrioritaria(string urlBase, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// usuId is a string here, whereas the Solicitar methods take it as an int.
        /// </summary>
        Task<StatusPrimeiraViaDTO> VerificarStatusPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuId, string itemPedidoId);

        /// <summary>
        /// This is the only method without urlBase or credentials: it takes a base64 photo string
        /// and returns a string.
        /// </summary>
        Task<string> verificarFoto(string photoBase64);
    }
}
