/*
 * Payment operations against a service at urlBase. Every method takes urlBase and the
 * PracaSegurancaDTO credentials first. ProcessarPagamentoPix and ConsultarPagamentoPix return
 * PagamentoPixDTO, and every other method returns AutorizacaoPagamentoDTO. Card and boleto calls
 * are grouped by method-name prefix, and each prefix has its own parameter list, so they are not
 * interchangeable. The debit method with the Rede prefix also carries 3-D Secure browser and
 * return-URL arguments.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IPagamentoRestService
    {
        /// <summary>
        /// tipoPedido is a TipoPedidoEnum here and in CieloAutorizarPagamentoCartao, but a plain
        /// int in every other card and boleto method.
        /// </summary>
        Task<PagamentoPixDTO> ProcessarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor);

        /// <summary>
        /// Looks up a payment by the Txid string alone, besides the connection arguments.
        /// </summary>
        Task<PagamentoPixDTO> ConsultarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, string Txid);

        /// <summary>
        /// Takes a cartaoHash instead of raw card fields, and a debito bool where the Rede methods
        /// split credit and debit into two methods.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> AdyenAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string cartaoHash, bool debito);

        /// <summary>
        /// Boleto generation needs the payer's name, cpf and address, a bank code, instructions and
        /// an integer diasVencimentoBoleto.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> AdyenGerarBoleto(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string nome, string sobrenome, string cpf, string rua, string numero, string cidade, string estado, string cep, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto);

        /// <summary>
        /// Takes raw card fields, with the expiry month and year as strings.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> StoneAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode);

        /// <summary>
        /// Compared with AdyenGerarBoleto, this adds tipoEndereco, complemento and bairro, so the
        /// argument lists differ at the call site.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> StoneGerarBoleto(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string nome, string sobrenome, string cpf, int tipoEndereco, string rua, string numero, string complemento, string cidade, string estado, string cep, string bairro, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto);

        /// <summary>
        /// Besides the card fields, this takes payer contact data and two parallel address blocks,
        /// suffixed Entrega and Cobranca, each passed as separate strings.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> RedeAutorizarPagamentoCredito(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode, string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf, string ruaEntrega, string numeroEntrega, string cepEntrega, string bairroEntrega, string cidadeEntrega, string estadoEntrega, string ruaCobranca, string numeroCobranca, string cepCobranca, string bairroCobranca, string cidadeCobranca, string estadoCobranca);

        /// <summary>
        /// Same parameters as RedeAutorizarPagamentoCredito, plus three trailing ones for 3-D
        /// Secure: a browser user agent and success and failure URLs.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> RedeAutorizarPagamentoDebito(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl, int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode, string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf, string ruaEntrega, string numeroEntrega, string cepEntrega, string bairroEntrega, string cidadeEntrega, string estadoEntrega, string ruaCobranca, string numeroCobranca, string cepCobranca, string bairroCobranca, string cidadeCobranca, string estadoCobranca, string threeDSecureBrowserUserAgent, string threeDSecureSuccessUrl, string threeDSecureFailureUrl);

        /// <summary>
        /// Fetches a result by redeReference alone and returns the same AutorizacaoPagamentoDTO as
        /// the authorization calls.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> RedeObterPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, string redeReference);

        /// <summary>
        /// Unlike the other card methods, it begins with an fpg string before pedidoId.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> CieloAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string fpg, string pedidoId, string pedidoIdCompl, TipoPedidoEnum tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode);
    }
}
