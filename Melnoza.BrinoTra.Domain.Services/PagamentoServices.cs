/*
 * Validates order and customer data for card and bank-slip requests, and forwards card, bank-slip
 * and Pix-style requests and queries to the injected IPagamentoRestService, returning its DTO.
 * Most payment methods run their input checks first and throw DomainValidationException before any
 * remote call is made. They then build a description from the order type, the amount in currency
 * format and the payment form, strip separators from card numbers, CPF and CEP where they take
 * them, and forward everything. The only shared state is the REST service reference set in the
 * constructor. The query methods forward their arguments unchanged.
 */
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class PagamentoServices : DisposableObject, IPagamentoServices
    {
        /// <summary>
        /// Set once in the constructor and used by every method except
        /// ObterAnosValidadeCartaoCredito. This class does no remote work of its own.
        /// </summary>
        private IPagamentoRestService _pagamentoRestService;

        public PagamentoServices(IPagamentoRestService pagamentoRestService)
        {
            _pagamentoRestService = pagamentoRestService;
        }

        public async Task<IEnumerable<int>> ObterAnosValidadeCartaoCredito()
        {
            // Runs on the thread pool via Task.Run, although the work is a short in-memory loop.
            return await Task.Run<List<int>>(() =>
            {
                var anos = new List<int>();
                // Counts 0 through 9 from the current UTC year, so with UTC year Y the result is
                // Y, Y+1, …, Y+9. Because it uses UTC, the first year follows the UTC calendar
                // rather than local time.
                for (int count = 0; count < 10; count++)
                    anos.Add(DateTime.UtcNow.AddYears(count).Year);
                return anos;
            });
        }

        public async Task<AutorizacaoPagamentoDTO> PagarCartaoAdyen(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string cartaoHash, bool debito)
        {
            try
            {
                // Convert.ToUInt64 returns 0 for a null string, so null and "0" reach this throw.
                // Non-numeric text throws FormatException, and text such as "-5" throws
                // OverflowException, before the comparison is made.
                if (Convert.ToUInt64(pedidoId) <= 0)
                    throw new DomainValidationException("Informe o código do pedido.");
                if (valor <= 0)
                    throw new DomainValidationException("Informe o valor.");
                // The card arrives only as a hash, so the hash is the single card field checked
                // here. The check rejects null, empty and whitespace-only text.
                if (String.IsNullOrEmpty(cartaoHash) || String.IsNullOrWhiteSpace(cartaoHash))
                    throw new DomainValidationException("Informe os dados do cartão.");
                // The debito flag is used twice: here to choose the payment-form text in the
                // description, and again as the final argument of the call.
                FormaPagamentoEnum formaPagamento = debito ? FormaPagamentoEnum.CartaoDebito : FormaPagamentoEnum.CartaoCredito;
                // The description has the form "<order type> - <amount> - SI.GO - <payment form>".
                // valor.ToString("C") formats the amount with the current culture's currency
                // format, so the text depends on the thread culture.
                var autorizacaoPagamento = await _pagamentoRestService.AdyenAutorizarPagamentoCartao(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " - SI.GO - " + formaPagamento.Descricao, cartaoHash, debito);
                autorizacaoPagamento.Sucesso = autorizacaoPagamento.Sucesso;
                return autorizacaoPagamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AutorizacaoPagamentoDTO> PagarCartaoStone(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode)
        {
            try
            {
                if (Convert.ToUInt64(pedidoId) <= 0)
                    throw new DomainValidationException("Informe o código do pedido.");
                if (valor <= 0)
                    throw new DomainValidationException("Informe o valor.");
                // All five card fields must be non-blank (null, empty and whitespace-only are
                // rejected). A failure in any of them produces the same message.
                if (String.IsNullOrEmpty(creditCardNumber) || String.IsNullOrWhiteSpace(creditCardNumber)
                    || String.IsNullOrEmpty(expMonth) || String.IsNullOrWhiteSpace(expMonth)
                    || String.IsNullOrEmpty(expYear) || String.IsNullOrWhiteSpace(expYear)
                    || String.IsNullOrEmpty(holderName) || String.IsNullOrWhiteSpace(holderName)
                    || String.IsNullOrEmpty(securityCode) || String.IsNullOrWhiteSpace(securityCode))
                    throw new DomainValidationException("Informe os dados do cartão.");
                // Spaces are removed from the card number, so "1234 5678" is sent as "12345678".
                // The other card fields are sent as typed.
                return await _pagamentoRestService.StoneAutorizarPagamentoCartao(urlBase, pracaSeguranca, pedidoId.ToString(), pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " - SI.GO - " + FormaPagamentoEnum.CartaoCredito.Descricao, creditCardNumber.Replace(" ", ""), expMonth, expYear, holderName, securityCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <param name="instrucoesBoleto">Instruções do boleto</param>
        /// <param name="diasVencimentoBoleto">Informar em qtde de dias para vencimento do boleto</param>
        public async Task<AutorizacaoPagamentoDTO> GerarBoletoAdyen(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor,
                                                                        string nome, string sobrenome, string cpf,
                                                                        string rua, string numero, string cidade,
                                                                        string cep, UFEnum estado, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto)
        {
            try
            {
                if (Convert.ToUInt64(pedidoId) <= 0)
                    throw new DomainValidationException("Informe o código do pedido.");
                if (valor <= 0)
                    throw new DomainValidationException("Informe o valor.");

                // Missing fields are collected rather than thrown one at a time, so a single
                // exception lists every gap.
                var erros = new StringBuilder();
                if (String.IsNullOrEmpty(nome) || String.IsNullOrWhiteSpace(nome))
                    erros.AppendLine("Nome");
                if (String.IsNullOrEmpty(sobrenome) || String.IsNullOrWhiteSpace(sobrenome))
                    erros.AppendLine("Sobrenome");
                if (String.IsNullOrEmpty(cpf) || String.IsNullOrWhiteSpace(cpf))
                    erros.AppendLine("CPF");
                if (String.IsNullOrEmpty(rua) || String.IsNullOrWhiteSpace(rua))
                    erros.AppendLine("Rua");
                if (String.IsNullOrEmpty(numero) || String.IsNullOrWhiteSpace(numero))
                    erros.AppendLine("Numero");
                if (String.IsNullOrEmpty(cidade) || String.IsNullOrWhiteSpace(cidade))
                    erros.AppendLine("Cidade");
                // This null check also protects the estado.Sigla dereference below, because the
                // method throws before reaching the call.
                if (estado == null)
                    erros.AppendLine("Estado");
                if (String.IsNullOrEmpty(cep) || String.IsNullOrWhiteSpace(cep))
                    erros.AppendLine("CEP");
                // The message has one field name per line, for example "Preencha todas as
                // informações:\n\nNome\nCEP\n" when nome and cep are blank.
                if (erros.Length > 0)
                    throw new DomainValidationException("Preencha todas as informações:\n\n" + erros.ToString());
                // CPF loses dots and dashes and CEP loses its dash, so "111.222.333-44" becomes
                // "11122233344" and "12345-678" becomes "12345678". Both are known to be non-blank
                // at this point, so Replace has a value to work on.
                var autorizacaoPagamento = await _pagamentoRestService.AdyenGerarBoleto(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " - SI.GO - " + FormaPagamentoEnum.Boleto.Descricao, nome, sobrenome, cpf.Replace(".", string.Empty).Replace("-", string.Empty), rua, numero, cidade, estado.Sigla, cep.Replace("-", string.Empty), codigoBancoBoleto, instrucoesBoleto, diasVencimentoBoleto);
                autorizacaoPagamento.Sucesso = autorizacaoPagamento.Sucesso;
                autorizacaoPagamento.UrlBoleto = autorizacaoPagamento.UrlBoleto;
                return autorizacaoPagamento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AutorizacaoPagamentoDTO> GerarBoletoStone(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor,
                                                                string nome, string sobrenome, string cpf, TipoEnderecoEnum tipoEndereco,
                                                                string rua, string numero, string complemento, string cidade,
                                                                string cep, UFEnum estado, string bairro, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto)
        {
                try
                {
                    if (Convert.ToUInt64(pedidoId) <= 0)
                        throw new DomainValidationException("Informe o código do pedido.");
                    if (valor <= 0)
                        throw new DomainValidationException("Informe o valor.");

                    var erros = new StringBuilder();
                    // Bairro and the address type are checked first, so they head the list in the
                    // error message.
                    if (String.IsNullOrEmpty(bairro) || String.IsNullOrWhiteSpace(bairro))
                        erros.AppendLine("Bairro");
                    // Short-circuit evaluation means tipoEndereco.Codigo is read only when
                    // tipoEndereco is not null. The Nenhum value counts as missing, just as null
                    // does.
                    if (tipoEndereco == null || tipoEndereco.Codigo == TipoEnderecoEnum.Nenhum.Codigo)
                        erros.AppendLine("Tipo Endereço");
                    if (String.IsNullOrEmpty(nome) || String.IsNullOrWhiteSpace(nome))
                        erros.AppendLine("Nome");
                    if (String.IsNullOrEmpty(sobrenome) || String.IsNullOrWhiteSpace(sobrenome))
                        erros.AppendLine("Sobrenome");
                    if (String.IsNullOrEmpty(cpf) || String.IsNullOrWhiteSpace(cpf))
                        erros.AppendLine("CPF");
                    if (String.IsNullOrEmpty(rua) || String.IsNullOrWhiteSpace(rua))
                        erros.AppendLine("Rua");
                    if (String.IsNullOrEmpty(numero) || String.IsNullOrWhiteSpace(numero))
                        erros.AppendLine("Numero");
                    if (String.IsNullOrEmpty(cidade) || String.IsNullOrWhiteSpace(cidade))
                        erros.AppendLine("Cidade");
                    if (estado == null)
                        erros.AppendLine("Estado");
                    if (String.IsNullOrEmpty(cep) || String.IsNullOrWhiteSpace(cep))
                        erros.AppendLine("CEP");
                    if (erros.Length > 0)
                        throw new DomainValidationException("Preencha todas as informações:\n\n" + erros.ToString());
                    // complemento is forwarded without any check, so it may be empty. The address
                    // type is sent as its Codigo.
                    var autorizacaoPagamento = await _pagamentoRestService.StoneGerarBoleto(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " - SI.GO - " + FormaPagamentoEnum.Boleto.Descricao, nome, sobrenome, cpf.Replace(".", string.Empty).Replace("-", string.Empty), tipoEndereco.Codigo, rua, numero, complemento, cidade, estado.Sigla, cep.Replace("-", string.Empty), bairro, codigoBancoBoleto, instrucoesBoleto, diasVencimentoBoleto);
                    autorizacaoPagamento.UrlBoleto = autorizacaoPagamento.UrlBoleto;
                    return autorizacaoPagamento;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
        }

        public async Task<AutorizacaoPagamentoDTO> PagarCartaoCreditoRede(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl,
                                            double valor,
                                            string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode,
                                            string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf,
                                            string rua, string numero, string cep, string bairro, string cidade, string estado)
        {
            try
            {
                var mensagemErro = string.Empty;
                // ValidarCamposRede reports failure through its return value and an out message
                // rather than throwing. The message is turned into the exception here.
                if (!ValidarCamposRede(nome, cpf, email, telefone, numero, cep, bairro, cidade, estado, out mensagemErro))
                    throw new DomainValidationException(mensagemErro);
                // The same street, number, CEP, district, city and state values are passed twice
                // in a row. CPF and CEP are stripped of separators the same way as in the
                // bank-slip methods.
                return await _pagamentoRestService.RedeAutorizarPagamentoCredito(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " SI.GO - " + FormaPagamentoEnum.CartaoCredito.Descricao, creditCardNumber.Replace(" ", ""), expMonth, expYear, holderName, securityCode, nome, email, 4, ddd, telefone, cpf.Replace(".", string.Empty).Replace("-", string.Empty), rua, numero, cep.Replace("-", string.Empty), bairro, cidade, estado, rua, numero, cep.Replace("-", string.Empty), bairro, cidade, estado);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AutorizacaoPagamentoDTO> PagarCartaoDebitoRede(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl,
                                            double valor,
                                            string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode,
                                            string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf,
                                            string rua, string numero, string cep, string bairro, string cidade, string estado,
                                            string threeDSecureBrowserUserAgent, string threeDSecureSuccessUrl, string threeDSecureFailureUrl)
        {
            try
            {
                var mensagemErro = string.Empty;
                if (!ValidarCamposRede(nome, cpf, email, telefone, numero, cep, bairro, cidade, estado, out mensagemErro))
                    throw new DomainValidationException(mensagemErro);
                // This builds the same request as the credit path with the debit payment form. It
                // also passes the three 3-D Secure values through unchanged at the end.
                return await _pagamentoRestService.RedeAutorizarPagamentoDebito(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl, tipoPedido.Codigo, valor, tipoPedido.Descricao + " - " + valor.ToString("C") + " - SI.GO - " + FormaPagamentoEnum.CartaoDebito.Descricao, creditCardNumber.Replace(" ", ""), expMonth, expYear, holderName, securityCode, nome, email, 4, ddd, telefone, cpf.Replace(".", string.Empty).Replace("-", string.Empty), rua, numero, cep.Replace("-", string.Empty), bairro, cidade, estado, rua, numero, cep.Replace("-", string.Empty), bairro, cidade, estado, threeDSecureBrowserUserAgent, threeDSecureSuccessUrl, threeDSecureFailureUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks nine customer fields, each for null, empty or whitespace-only. It returns false
        /// with a user-facing message naming every blank field, or returns true with an empty
        /// message.
        /// </summary>
        private bool ValidarCamposRede(string nome, string cpf, string email, string telefone, string numero, string cep, string bairro, string cidade, string estado, out string mensagemErro)
        {
            var camposNaoPreenchidos = new StringBuilder();
            if (String.IsNullOrEmpty(nome) || String.IsNullOrWhiteSpace(nome))
                camposNaoPreenchidos.Append("Nome, ");
            if (String.IsNullOrEmpty(cpf) || String.IsNullOrWhiteSpace(cpf))
                camposNaoPreenchidos.Append("CPF, ");
            if (String.IsNullOrEmpty(email) || String.IsNullOrWhiteSpace(email))
                camposNaoPreenchidos.Append("Email, ");
            if (String.IsNullOrEmpty(telefone) || String.IsNullOrWhiteSpace(telefone))
                camposNaoPreenchidos.Append("Telefone, ");
            if (String.IsNullOrEmpty(numero) || String.IsNullOrWhiteSpace(numero))
                camposNaoPreenchidos.Append("Número, ");
            if (String.IsNullOrEmpty(cep) || String.IsNullOrWhiteSpace(cep))
                camposNaoPreenchidos.Append("CEP, ");
            if (String.IsNullOrEmpty(bairro) || String.IsNullOrWhiteSpace(bairro))
                camposNaoPreenchidos.Append("Bairro, ");
            if (String.IsNullOrEmpty(cidade) || String.IsNullOrWhiteSpace(cidade))
                camposNaoPreenchidos.Append("Cidade, ");
            // Estado is the last candidate and is appended without a trailing separator.
            if (String.IsNullOrEmpty(estado) || String.IsNullOrWhiteSpace(estado))
                camposNaoPreenchidos.Append("Estado");
            if (camposNaoPreenchidos.Length > 0)
            {
                // Trim must run before TrimEnd(','), or the trailing space would block the comma
                // removal. For example, with nome and cep blank the builder holds "Nome, CEP, ",
                // Trim gives "Nome, CEP,", and TrimEnd gives "Nome, CEP".
                mensagemErro = "É necessário que o(s) campo(s) " + camposNaoPreenchidos.ToString().Trim().TrimEnd(',') + " do seu cadastro seja(m) preenchido(s) para poder finalizar a compra.";
                return false;
            }
            else
                mensagemErro = string.Empty;
            return true;
        }

        public async Task<AutorizacaoPagamentoDTO> RedeObterPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, string redeReference)
        {
            try
            {
                // The reference is forwarded unchanged to look up a payment, with no local
                // validation.
                return await _pagamentoRestService.RedeObterPagamento(urlBase, pracaSeguranca, redeReference);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<PagamentoPixDTO> ProcessarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl,
                                                                    double valor)
        {
            try
            {
                // No local validation is done here. The whole TipoPedidoEnum is forwarded rather
                // than only its code.
                return await _pagamentoRestService.ProcessarPagamentoPix(urlBase, pracaSeguranca, tipoPedido, pedidoId, pedidoIdCompl, valor);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<PagamentoPixDTO> ConsultarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, string txid)
        {
            try
            {
                return await _pagamentoRestService.ConsultarPagamentoPix(urlBase, pracaSeguranca, txid);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AutorizacaoPagamentoDTO> PagarCartaoCielo(string urlBase, PracaSegurancaDTO pracaSeguranca, string fpg, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode)
        {
            try
            {
                // These are the same order, amount and card checks as PagarCartaoStone, in the
                // same order.
                if (Convert.ToUInt64(pedidoId) <= 0)
                    throw new DomainValidationException("Informe o código do pedido.");
                if (valor <= 0)
                    throw new DomainValidationException("Informe o valor.");
                if (String.IsNullOrEmpty(creditCardNumber) || String.IsNullOrWhiteSpace(creditCardNumber)
                    || String.IsNullOrEmpty(expMonth) || String.IsNullOrWhiteSpace(expMonth)
                    || String.IsNullOrEmpty(expYear) || String.IsNullOrWhiteSpace(expYear)
                    || String.IsNullOrEmpty(holderName) || String.IsNullOrWhiteSpace(holderName)
                    || String.IsNullOrEmpty(securityCode) || String.IsNullOrWhiteSpace(securityCode))
                    throw new DomainValidationException("Informe os dados do cartão.");
                // fpg is forwarded unchanged and the whole tipoPedido is passed. The description
                // has the same shape as the other card methods, built with string.Format.
                return await _pagamentoRestService.CieloAutorizarPagamentoCartao(urlBase, pracaSeguranca, fpg, pedidoId.ToString(), pedidoIdCompl, tipoPedido, valor, string.Format("{0} - {1} - SI.GO - {2}", tipoPedido.Descricao, valor.ToString("C"), FormaPagamentoEnum.CartaoCredito.Descricao), creditCardNumber.Replace(" ", ""), expMonth, expYear, holderName, securityCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
