/*
 * Sends payment requests for PIX, Adyen, Stone, Rede and Cielo to a payment gateway whose base URL
 * the caller passes in, and turns each gateway reply into a business DTO. Every public method
 * follows the same path: build the endpoint URL, build the request body, open a new
 * AsyncRestClient set up with basic auth from pracaSeguranca.Authorization, send the request with
 * the inherited DefaultHeaders, throw RestException if the reply is null, then copy selected reply
 * fields into the result. The class keeps no state between calls, because each call creates and
 * disposes its own client. The public Rede credit and debit methods both go through one private
 * method and differ only by a debito flag and the 3-D Secure values.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
	/// <summary>
	/// Gateway client for payment operations; the shared setup, including DefaultHeaders, comes
	/// from GatewayRestService.
	/// </summary>
	public class PagamentoRestService : GatewayRestService, IPagamentoRestService
	{
		public PagamentoRestService() : base()
		{
		}

		#region ProcessarPagamentoPix

		/// <summary>
		/// Creates a PIX charge and returns what the caller needs to show it: the QR code image and
		/// its text, the expiry time, the institution, the amount, the timestamp and the
		/// transaction id for later lookups through ConsultarPagamentoPix.
		/// </summary>
		public async Task<PagamentoPixDTO> ProcessarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido, string pedidoId, string pedidoIdCompl, double valor)
		{
			try
			{
				// urlBase is joined as plain text, so it should have no trailing slash; a base
				// ending in "/" would produce "//payment/processar-pagamento".
				var urlConsulta = urlBase + "/payment/processar-pagamento";
				var method = HttpMethod.Post;

				// The same pedidoId fills IpAddress and every order identifier in Pedido. FPG
				// carries the PIX description text, not its code, which matches the Cielo call
				// that sends FPG on this same endpoint.
				var requestData = new
				{
					FPG = FormaPagamentoEnum.PIX.Descricao,
					valor = valor,
					IpAddress = pedidoId,
					Pedido = new
					{
						Melnoza = tipoPedido.CodigoMelnoza,
						PedidoIdSmartpay = pedidoId,
						PedidoIdTransacao = pedidoId,
						PedidoIdAplicacao = pedidoId,
						PedidoIdLojista = pedidoId
					}
				};

				// The using block disposes the client when the call ends, whether it returns
				// normally or throws; credentials are set on the client before SendAsync so the
				// request is sent with them.
				using (var _client = new AsyncRestClient<PixResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					PixResponseDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					// A null reply is treated as the gateway being unavailable, and the
					// user-facing message says so; it does not mean the payment was refused, which
					// comes back through Sucesso.
					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new PagamentoPixDTO()
					{
						IdTransacao = response.idTransacao,
						ImagemQRcode = response.imagemQRcode,
						Sucesso = response.Success,
						TextoImagemQRcode = response.textoImagemQRcode,
						TempoExpiracao = response.tempoExpiracao,
						Instituicao = response.instituicao,
						Valor = response.valor,
						DataHora = response.dataHora
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region ConsultarPagamentoPix

		/// <summary>
		/// Looks up a PIX charge by its transaction id. Only Sucesso, Status and Valor are filled
		/// in the result; the QR code fields are left at their defaults.
		/// </summary>
		public async Task<PagamentoPixDTO> ConsultarPagamentoPix(string urlBase, PracaSegurancaDTO pracaSeguranca, string Txid)
		{
			try
			{
				// Txid is added to the query string exactly as given.
				var urlConsulta = urlBase + "/payment/pix/consulta?txid=" + Txid;

				var method = HttpMethod.Get;

				using (var _client = new AsyncRestClient<PixResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					// This GET uses the SendAsync overload with no request body.
					PixResponseDTO response = await _client.SendAsync(method, urlConsulta, DefaultHeaders);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new PagamentoPixDTO()
					{
						Sucesso = response.Success,
						Status = response.status,
						Valor = response.valor
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region Adyen

		#region Autorizar Pagamento

		/// <summary>
		/// Authorises a card payment through Adyen. The debito flag chooses the debit or credit
		/// payment-type code, and the card is sent only as cartaoHash, never as raw card data.
		/// Adyen, Stone and Rede all post to the same /payment/authorise path and differ only by
		/// the wrapper property name (AdyenRequest, StoneRequest, RedeRequest).
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> AdyenAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string cartaoHash, bool debito)
		{
			try
			{
				var urlConsulta = urlBase + "/payment/authorise";

				var method = HttpMethod.Post;

				#region requestData

				// The anonymous object is serialised as it stands, so its property names become
				// the JSON keys the gateway reads; renaming a property changes the wire format.
				var requestData = new
				{
					AdyenRequest = new
					{
						paymentType = debito ? FormaPagamentoEnum.CartaoDebito.Codigo : FormaPagamentoEnum.CartaoCredito.Codigo,
						orderType = tipoPedido,
						orderCode = pedidoId,
						complementCode = pedidoIdCompl,
						cardHash = cartaoHash,
						amount = valor,
						reference = descricao
					}
				};

				#endregion

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					// Only the success flag and the transaction id are passed back for card
					// authorisations.
					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						TransactionId = response.TransactionId
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Autoriza a transação do boleto
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> AdyenGerarBoleto(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string nome, string sobrenome, string cpf, string rua, string numero, string cidade, string estado, string cep,
			int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto)
		{
			try
			{
				// The boleto goes to the same authorise path as cards and is told apart only by
				// the Boleto payment-type code in the body.
				var urlConsulta = urlBase + "/payment/authorise";

				var method = HttpMethod.Post;

				#region requestData

				// Besides the order data, the boleto needs the payer's name, CPF and address, the
				// bank code, the printed instructions and the number of days until the due date.
				var requestData = new
				{
					AdyenRequest = new
					{
						paymentType = FormaPagamentoEnum.Boleto.Codigo,
						orderType = tipoPedido,
						orderCode = pedidoId,
						complementCode = pedidoIdCompl,
						amount = valor,
						reference = descricao,
						nome = nome,
						sobrenome = sobrenome,
						cpf = cpf,
						rua = rua,
						numero = numero,
						cidade = cidade,
						estado = estado,
						cep = cep,
						codigoBancoBoleto = codigoBancoBoleto,
						instrucoesBoleto = instrucoesBoleto,
						diasVencimentoBoleto = diasVencimentoBoleto
					}
				};

				#endregion

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						// This null-reply message is worded differently from the other methods'
						// messages.
						throw new RestException("Não foi possível acessar os serviços de pagamento, tente novamente.");
					}

					// UrlBoleto is passed back so the caller can show or link the generated
					// boleto.
					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						TransactionId = response.TransactionId,
						UrlBoleto = response.UrlBoleto
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#endregion

		#region Stone 

		#region AutorizarPagamento

		/// <summary>
		/// Autoriza a transação do cartão de credito
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> StoneAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode)
		{
			try
			{
				var urlConsulta = urlBase + "/payment/authorise";

				var method = HttpMethod.Post;

				#region requestData

				// Unlike Adyen, Stone receives the raw card number, expiry month and year, holder
				// name and security code. paymentType is always the credit code because this
				// method has no debit option.
				var requestData = new
				{
					StoneRequest = new
					{
						paymentType = FormaPagamentoEnum.CartaoCredito.Codigo,
						orderType = tipoPedido,
						orderCode = pedidoId,
						complementCode = pedidoIdCompl,
						creditCardNumber = creditCardNumber,
						expMonth = expMonth,
						expYear = expYear,
						holderName = holderName,
						securityCode = securityCode,
						amount = valor,
						reference = descricao
					}
				};

				#endregion

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						TransactionId = response.TransactionId
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region GerarBoleto

		/// <summary>
		/// Autoriza a transação do boleto
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> StoneGerarBoleto(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string nome, string sobrenome, string cpf, int tipoEndereco, string rua, string numero, string complemento,
			string cidade, string estado, string cep, string bairro, int codigoBancoBoleto, string instrucoesBoleto, int diasVencimentoBoleto)
		{
			try
			{
				var urlConsulta = urlBase + "/payment/authorise";

				var method = HttpMethod.Post;

				// The Stone boleto body also carries tipoEndereco, complemento and bairro, which
				// the Adyen boleto body does not send.
				var requestData = new
				{
					StoneRequest = new
					{
						paymentType = FormaPagamentoEnum.Boleto.Codigo,
						orderType = tipoPedido,
						orderCode = pedidoId,
						complementCode = pedidoIdCompl,
						amount = valor,
						reference = descricao,
						nome = nome,
						sobrenome = sobrenome,
						cpf = cpf,
						tipoEndereco = tipoEndereco,
						rua = rua,
						numero = numero,
						complemento = complemento,
						cidade = cidade,
						estado = estado,
						cep = cep,
						bairro = bairro,
						codigoBancoBoleto = codigoBancoBoleto,
						instrucoesBoleto = instrucoesBoleto,
						diasVencimentoBoleto = diasVencimentoBoleto
					}
				};

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						UrlBoleto = response.UrlBoleto,
						TransactionId = response.TransactionId
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#endregion

		#region Rede

		public async Task<AutorizacaoPagamentoDTO> RedeAutorizarPagamentoCredito(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode,
			string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf,
			string ruaEntrega, string numeroEntrega, string cepEntrega, string bairroEntrega, string cidadeEntrega, string estadoEntrega,
			string ruaCobranca, string numeroCobranca, string cepCobranca, string bairroCobranca, string cidadeCobranca, string estadoCobranca)
		{
			try
			{
				// Credit path: it passes debito false and nulls for the three 3-D Secure values,
				// so none of those keys is added to the request body.
				var response = await RedeAutorizarPagamentoCartao(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl,
					tipoPedido, valor, descricao, creditCardNumber, expMonth, expYear, holderName, securityCode,
					nome, email, tipoTelefone, ddd, telefone, cpf,
					ruaEntrega, numeroEntrega, cepEntrega, bairroEntrega, cidadeEntrega, estadoEntrega, ruaCobranca, numeroCobranca, cepCobranca,
					bairroCobranca, cidadeCobranca, estadoCobranca, false,null, null, null);

				return response;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Debit path: the caller must provide the browser user agent and the success and failure
		/// URLs that the gateway uses for 3-D Secure.
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> RedeAutorizarPagamentoDebito(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode,
			string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf,
			string ruaEntrega, string numeroEntrega, string cepEntrega, string bairroEntrega, string cidadeEntrega, string estadoEntrega,
			string ruaCobranca, string numeroCobranca, string cepCobranca, string bairroCobranca, string cidadeCobranca, string estadoCobranca,
			string threeDSecureBrowserUserAgent, string threeDSecureSuccessUrl, string threeDSecureFailureUrl)
		{
			try
			{
				// Passes debito true so the private builder adds the debit code and the 3-D Secure
				// keys.
				var response = await RedeAutorizarPagamentoCartao(urlBase, pracaSeguranca, pedidoId, pedidoIdCompl,
					tipoPedido, valor, descricao, creditCardNumber, expMonth, expYear, holderName, securityCode,
					nome, email, tipoTelefone, ddd, telefone, cpf,
					ruaEntrega, numeroEntrega, cepEntrega, bairroEntrega, cidadeEntrega, estadoEntrega, ruaCobranca, numeroCobranca, cepCobranca,
					bairroCobranca, cidadeCobranca, estadoCobranca, true,
					threeDSecureBrowserUserAgent, threeDSecureSuccessUrl, threeDSecureFailureUrl);

				return response;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Autoriza a transação do cartão de debito/credito
		/// </summary>
		private async Task<AutorizacaoPagamentoDTO> RedeAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string pedidoId, string pedidoIdCompl,
			int tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode,
			string nome, string email, int tipoTelefone, string ddd, string telefone, string cpf,
			string ruaEntrega, string numeroEntrega, string cepEntrega, string bairroEntrega, string cidadeEntrega, string estadoEntrega,
			string ruaCobranca, string numeroCobranca, string cepCobranca, string bairroCobranca, string cidadeCobranca, string estadoCobranca, bool debito,
			string threeDSecureBrowserUserAgent, string threeDSecureSuccessUrl, string threeDSecureFailureUrl)
		{
			try
			{
				var urlConsulta = urlBase + "/payment/authorise";

				var method = HttpMethod.Post;

				#region requestData

				// Dictionaries are used instead of an anonymous type so that keys can be added
				// only under some conditions, such as the 3-D Secure keys for debit. Each key is
				// added once, and Dictionary.Add would throw on a duplicate.
				var redeRequest = new Dictionary<string, object>();
				var data = new Dictionary<string, object>();

				// For debit, the debit code and the three 3-D Secure keys are added. For credit,
				// those keys are left out entirely rather than sent as nulls.
				if (debito)
				{
					data.Add("paymentType", FormaPagamentoEnum.CartaoDebito.Codigo);
					data.Add("threeDSecureBrowserUserAgent", threeDSecureBrowserUserAgent);
					data.Add("threeDSecureSuccessUrl", threeDSecureSuccessUrl);
					data.Add("threeDSecureFailureUrl", threeDSecureFailureUrl);
				}
				else
					data.Add("paymentType", FormaPagamentoEnum.CartaoCredito.Codigo);

				data.Add("orderType", tipoPedido);
				data.Add("orderCode", pedidoId);
				data.Add("complementCode", pedidoIdCompl);
				data.Add("cardNumber", creditCardNumber);
				data.Add("expMonth", expMonth);
				data.Add("expYear", expYear);
				data.Add("holderName", holderName);
				data.Add("securityCode", securityCode);
				data.Add("amount", valor);
				data.Add("reference", descricao);

				var phone = new Dictionary<string, object>();

				// telefone must look like "(DD)number". For "(11)98765-4321", the split on ')'
				// gives codArea "11" and numTel "987654321". A space after ')' stays at the start
				// of numTel. A value with no ')' makes index [1] throw IndexOutOfRangeException,
				// and a null telefone throws NullReferenceException, before any request is sent.
				var numTel = telefone.Split(')')[1].Replace("-", "");
				var codArea = telefone.Split(')')[0].Replace("(", "");

				// tipoTelefone is passed through as the phone type number without any check here.
				phone.Add("type", tipoTelefone);
				phone.Add("ddd", codArea);
				phone.Add("number", numTel);

				// consumer nests the phone dictionary, so the body is built as RedeRequest, then
				// consumer, then phone.
				var consumer = new Dictionary<string, object>();

				consumer.Add("name", nome);
				consumer.Add("email", email);
				consumer.Add("phone", phone);
				consumer.Add("cpf", cpf);

				// Delivery and billing addresses use the same key set but are built from separate
				// parameters, so they can differ.
				var shipping = new Dictionary<string, object>();
				shipping.Add("address", ruaEntrega);
				shipping.Add("number", numeroEntrega);
				shipping.Add("zipCode", cepEntrega);
				shipping.Add("neighbourhood", bairroEntrega);
				shipping.Add("city", cidadeEntrega);
				shipping.Add("state", estadoEntrega);

				var billing = new Dictionary<string, object>();
				billing.Add("address", ruaCobranca);
				billing.Add("number", numeroCobranca);
				billing.Add("zipCode", cepCobranca);
				billing.Add("neighbourhood", bairroCobranca);
				billing.Add("city", cidadeCobranca);
				billing.Add("state", estadoCobranca);

				data.Add("consumer", consumer);
				data.Add("shipping", shipping);
				data.Add("billing", billing);

				// The whole payload sits under a single RedeRequest key, in the same way the other
				// providers use AdyenRequest and StoneRequest.
				redeRequest.Add("RedeRequest", data);

				#endregion

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					// The nested dictionaries are converted with ToExpando before they are sent,
					// and no null check is made on them.
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, redeRequest.ToExpando(), DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					// Rede also returns ReturnMessage and Rede3DS, so a debit caller can receive
					// what it needs to continue the 3-D Secure step.
					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						TransactionId = response.TransactionId,
						ReturnMessage = response.ReturnMessage,
						Rede3DS = response.Rede3DS
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Reads a Rede payment by its reference and returns the same fields as authorisation,
		/// which lets a caller check the state of a payment started with
		/// RedeAutorizarPagamentoDebito.
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> RedeObterPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, string redeReference)
		{
			try
			{
				// redeReference becomes the last path segment exactly as given.
				var urlConsulta = urlBase + "/payment/getPayment/rede/" + redeReference;

				var method = HttpMethod.Get;

				using (var _client = new AsyncRestClient<AutorizacaoPagamentoResponseDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					// A GET with a null body, sent through the same SendAsync overload that the
					// POST methods use.
					AutorizacaoPagamentoResponseDTO response = await _client.SendAsync(method, urlConsulta, null, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Success,
						TransactionId = response.TransactionId,
						ReturnMessage = response.ReturnMessage,
						Rede3DS = response.Rede3DS
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region Cielo

		/// <summary>
		/// Autoriza a transação do cartão de debito/credito
		/// </summary>
		public async Task<AutorizacaoPagamentoDTO> CieloAutorizarPagamentoCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string fpg, string pedidoId, string pedidoIdCompl,
			TipoPedidoEnum tipoPedido, double valor, string descricao, string creditCardNumber, string expMonth, string expYear, string holderName, string securityCode)
		{
			try
			{
				// Cielo uses the processar-pagamento path, the same one as PIX and not
				// /payment/authorise. The caller supplies the payment form fpg as text instead of
				// choosing it from a flag.
				var urlConsulta = urlBase + "/payment/processar-pagamento";

				var method = HttpMethod.Post;

				#region requestData

				// The Pedido block is built the same way as in the PIX request, with pedidoId in
				// every identifier and in IpAddress. The card is sent raw under CC, and the
				// CodigoSegurança property name includes the ç, which appears as-is in the JSON
				// key.
				var requestData = new
				{
					FPG = fpg,
					valor = valor,
					IpAddress = pedidoId,
					Pedido = new
					{
						Melnoza = tipoPedido.CodigoMelnoza,
						PedidoIdSmartpay = pedidoId,
						PedidoIdTransacao = pedidoId,
						PedidoIdAplicacao = pedidoId,
						PedidoIdLojista = pedidoId
					},
					CC = new
					{
						NumCartao = creditCardNumber,
						MesExp = expMonth,
						AnoExp = expYear,
						NomeTitular = holderName,
						CodigoSegurança = securityCode
					}
				};

				#endregion

				// The reply is read straight into AutorizacaoPagamentoDTO instead of a separate
				// response DTO, and idTransacao from that reply is copied into TransactionId of a
				// new result object.
				using (var _client = new AsyncRestClient<AutorizacaoPagamentoDTO>())
				{
					_client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
					AutorizacaoPagamentoDTO response = await _client.SendAsync(method, urlConsulta, requestData, DefaultHeaders, isJsonBase64: false);

					if (response == null)
					{
						throw new RestException("Os serviços de pagamento estão indisponíveis no momento. Tente novamente mais tarde");
					}

					return new AutorizacaoPagamentoDTO()
					{
						Sucesso = response.Sucesso,
						TransactionId = response.idTransacao
					};
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion
	}
}
