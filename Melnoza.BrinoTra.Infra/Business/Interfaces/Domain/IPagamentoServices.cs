/*
 * Declares payment operations: card charges through several providers, bank-slip generation, Pix
 * charges and status queries, and a lookup of an earlier card payment by reference. Most methods
 * start with the same block of parameters: base URL, PracaSegurancaDTO, TipoPedidoEnum, order id,
 * pedidoIdCompl and amount, with fpg inserted in one of them. Most return an
 * AutorizacaoPagamentoDTO; the Pix calls return a PagamentoPixDTO instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IPagamentoServices
    {
        /// <summary>
        /// Takes no arguments at all, not even a URL or security data, and returns a sequence of
        /// ints.
        /// </summary>
        Task<IEnumerable<int>> ObterAnosValidadeCartaoCredito();

        /// <summary>
        /// This card method takes a card hash and a debit flag, while the other card methods take
        /// the raw card number, expiry month, expiry year, holder name and security code as
        /// strings.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> PagarCartaoAdyen(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string cartaoHash, bool debito);

        Task<AutorizacaoPagamentoDTO> PagarCartaoStone(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode);

        /// <summary>
        /// The two bank-slip generators share bank code, instructions, days until due and a UFEnum
        /// state. The second one adds tipoEndereco, complemento and bairro.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> GerarBoletoAdyen(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string nome, string sobrenome, string cpf, string rua, string numero, string cidade, string cep, UFEnum estado, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto);

        Task<AutorizacaoPagamentoDTO> GerarBoletoStone(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string nome, string sobrenome, string cpf, TipoEnderecoEnum tipoEndereco, string rua, string numero, string complemento, string cidade, string cep, UFEnum estado, string bairro, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto);

        /// <summary>
        /// The debit variant below adds three trailing 3-D Secure fields: the browser user agent
        /// and the success and failure URLs. In both methods the state is a plain string, not
        /// UFEnum.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> PagarCartaoCreditoRede(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode, string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf, string rua, string numero, string cep, string bairro, string cidade, string estado);

        Task<AutorizacaoPagamentoDTO> PagarCartaoDebitoRede(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode, string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf, string rua, string numero, string cep, string bairro, string cidade, string estado, string threeDSecureBrowserUserAgent, string threeDSecureSuccessUrl, string threeDSecureFailureUrl);

        /// <summary>
        /// Looks up a payment by a reference string alone, with no order data.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> RedeObterPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, string redeReference);

        Task<PagamentoPixDTO> ProcessarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor);

        /// <summary>
        /// Queries a Pix charge by txid, which is its only input besides the URL and the security
        /// data.
        /// </summary>
        Task<PagamentoPixDTO> ConsultarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, string txid);

        /// <summary>
        /// fpg sits between the security data and the order type, so this method breaks the
        /// parameter order shared by the others.
        /// </summary>
        Task<AutorizacaoPagamentoDTO> PagarCartaoCielo(string urlBase, PracaSegurancaDTO pracaSeguranca, string fpg, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode);
    }
}
