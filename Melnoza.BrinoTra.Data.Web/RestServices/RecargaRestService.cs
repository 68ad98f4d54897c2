/*
 * Wraps a remote order and card service behind async methods. All but one of them follow the same
 * steps: build a URL under the caller's urlBase, open a fresh AsyncRestClient authorised with the
 * token in pracaSeguranca.AuthToken, send one request with the shared Headers from the base class,
 * and map the typed response into a result DTO. The read methods list orders, charges, restriction
 * reasons, statements, service values and parameters. The write methods save and pay recharge
 * orders, request first or second card copies, block cards and store photos. Callers get either a
 * mapped DTO or an exception, because most methods turn a missing response into a RestException
 * with the base class's generic message, and many also reject response codes outside an accepted
 * set. The one method outside this pattern is verificarFoto, which posts a SOAP envelope through a
 * plain HttpClient and reports its outcome as a string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    /// <summary>
    /// Holds no fields of its own. Headers and the generic error message come from the base class.
    /// Each method creates and disposes its own HTTP client, so nothing request-specific survives
    /// from one call to the next.
    /// </summary>
    public class RecargaRestService : MelnozaRestServices, IRecargaRestServices
    {
        /// <inheritdoc />
        public RecargaRestService()
        {

        }

        /// <inheritdoc />
        public async Task<IEnumerable<PedidoDTO>> ListarPedidosRecarga(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId)
        {
            // Whatever is raised inside reaches the caller: the RestExceptions thrown by the
            // checks below and any transport error from SendAsync alike.
            try
            {
                // Both tests must pass before the filter is added. An empty or whitespace-only
                // pedidoId leaves the query without a pedidoId filter, so all of the user's orders
                // are requested.
                string pedidoQuery = !string.IsNullOrEmpty(pedidoId) && !string.IsNullOrWhiteSpace(pedidoId) ?
                    $"&pedidoId={pedidoId}" :
                    string.Empty;

                // Example: usuarioId "7" and pedidoId "42" give
                // {urlBase}/usuariosistema/7/pedido?mapInterno=true&pedidoId=42. Without an id the
                // URL ends at mapInterno=true, which is why the filter fragment starts with & and
                // not ?.
                string urlPath = $"{urlBase}/usuariosistema/{usuarioId}/pedido?mapInterno=true{pedidoQuery}";
                var httpMethod = HttpMethod.Get;
                // The type argument is the response type SendAsync returns. The using block
                // disposes the client as soon as the result has been mapped or an exception leaves
                // the block.
                using (var _client = new AsyncRestClient<ListarPedidosRecargaResponseDTO>())
                {
                    // The token has to be set before SendAsync, because the request goes out
                    // inside that call. A null pracaSeguranca fails here with
                    // NullReferenceException, before anything is sent.
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    // When SendAsync yields no response object, the caller gets the generic
                    // message instead of a null list.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // A 400 carries the server's reason. The description of the first error entry
                    // is used, and the generic message replaces it when the errors list is null or
                    // empty or that description is null.
                    if (response?.Codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    // Only 200, 201 and 202 pass. A 404 or 500 code, for example, raises the
                    // generic RestException. A 400 never gets this far because the check above has
                    // already thrown.
                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // A success code does not guarantee a list: if Pedidos is absent the caller
                    // receives null, not an empty sequence.
                    return response?.Pedidos;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<PedidoDTO>> ListarTodosPedidos(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId)
        {
            try
            {
                // The query always carries numDias=30 next to mapInterno=true, so the period
                // requested is fixed here and not chosen by the caller.
                string urlBaseCompleta = "{tipoPedido}/status/{statusPedido}?mapInterno=true" + "&numDias=30";
                string pathSolicitarSegundaVia = $"{urlBaseCompleta}";
                // The result has the shape {urlBase}/usuariosistema/{usuarioId}/pedido/ followed
                // by the fixed path and query built above.
                string urlPath = $"{urlBase}/usuariosistema/{usuarioId}/pedido/" + pathSolicitarSegundaVia;
                var httpMethod = HttpMethod.Get;
                // Shares its response type and code checks with ListarPedidosRecarga, so both
                // methods return the same Pedidos list shape and fail in the same way.
                using (var _client = new AsyncRestClient<ListarPedidosRecargaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (response?.Codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return response?.Pedidos;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<CMMVendaDTO> CMMMaximo(string urlBase, PracaSegurancaDTO pracaSeguranca, int tipId, int carId)
        {
            try
            {
                // tipId and carId go into the query string. The reply's CmmResult is returned
                // together with its code and message.
                string urlPath = $"{urlBase}/pedido/cmm?tipId={tipId}&carId={carId}";
                var httpMethod = HttpMethod.Get;
                using (var _client = new AsyncRestClient<CMMValorResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (response?.Codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    // This endpoint also accepts 210, 211 and 212 as success, alongside 200 to
                    // 202. A 211 reply, for example, returns a CMMVendaDTO whose Codigo is 211.
                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202) &&
                        !response.Codigo.Equals(210) &&
                        !response.Codigo.Equals(211) &&
                        !response.Codigo.Equals(212))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Codigo is copied through so that callers can still tell which of the six
                    // accepted codes arrived.
                    return new CMMVendaDTO
                    {
                        Mensagem = response.Mensagem,
                        Codigo = response.Codigo,
                        CMMResult = response.CmmResult
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<ICollection<CartoesPermitidosParaPrimeiraViaDTO>> CartoesPermitidosParaPrimeiraVia(
            string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // Needs no input beyond the base URL and the token; the list returned is the same
                // for every caller holding a valid token.
                string urlPath = $"{urlBase}/pedido/cartoesParaPrimeiraVia";
                var httpMethod = HttpMethod.Get;
                using (var _client = new AsyncRestClient<CartoesPermitidosParaPrimeiraViaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // This response type spells its code field codigo in lower case, unlike the
                    // Codigo of the order responses. The 400 handling is otherwise identical.
                    if (response?.codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    // Uses the wider accepted set, as CMMMaximo does: 200 to 202 and 210 to 212.
                    if (!response.codigo.Equals(200) &&
                        !response.codigo.Equals(201) &&
                        !response.codigo.Equals(202) &&
                        !response.codigo.Equals(210) &&
                        !response.codigo.Equals(211) &&
                        !response.codigo.Equals(212))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // The cartoes collection is returned as received and may be null even after a
                    // success code.
                    return response.cartoes;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }


        /// <inheritdoc />
        public async Task<SalvarPedidoDTO> SalvarPedidoRecarga(
            string urlBase,
            PracaSegurancaDTO pracaSeguranca,
            string usuarioId,
            string usuarioTransporteId,
            int tipoCartao,
            int categoriaCartao,
            double valor,
            double taxa,
            int operacaoTaxa,
            int quantidade,
            DateTime dataAgendamento,
            FormaPagamentoEnum formaPagamento)
        {
            try
            {
                // A POST to {urlBase}/pedido creates the order. ConfirmarPagamento sends a PUT to
                // this same path, keyed by an order id such as the PedidoId returned here.
                string urlPath = $"{urlBase}/pedido";
                var httpMethod = HttpMethod.Post;
                // valor is sent twice, as the order total and as the value of the single item,
                // while quantidade appears only at order level. A null formaPagamento throws
                // NullReferenceException while building this object; the first-copy methods
                // instead fall back to 0.
                var payload = new
                {
                    catId = categoriaCartao
                    ,
                    pedidoValor = valor,
                    quantidade = quantidade
                    ,
                    datAgendamento = dataAgendamento,
                    tipoPagamentoId = formaPagamento.Codigo
                    ,
                    usuarioId = usuarioId
                    ,
                    mapInterno = true,
                    itensPedidos = new List<dynamic>()
                    {
                        new
                        {
                            // The item's entidade is the transport user id, which is separate from
                            // the order-level usuarioId. The fee and its operation travel on the
                            // item, not on the order.
                            entidade = usuarioTransporteId
                            ,
                            itemValor = valor
                            ,
                            tipoCartao = tipoCartao
                            ,
                            taxa = taxa
                            ,
                            operacaoTaxa = operacaoTaxa
                        }
                    }
                };

                using (var _client = new AsyncRestClient<SalvarPedidoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    // This is the overload that takes a payload. It is called with
                    // sendObjectAsJson: false, as every other write in this class is.
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // In this response the erros list holds plain strings, so its first entry is
                    // the message itself rather than an object with a description.
                    if (response?.Codigo == 400)
                    {
                        throw new RestException(response.erros?.FirstOrDefault() ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Only the message, the new order id and the entity id are returned. The code
                    // is dropped once it has passed the check above.
                    return new SalvarPedidoDTO
                    {
                        Mensagem = response.Mensagem,
                        PedidoId = response.PedidoId,
                        EntidadeId = response.EntidadeId
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraVia(
            string urlBase,
            PracaSegurancaDTO pracaSeguranca,
            int usuId,
            int UsuarioSistema,
            int orgId,
            int id,
            double ValorServico,
            double Taxa,
            int operacaoTaxa,
            TipoPedidoEnum TipoPedido,
            FormaPagamentoEnum formaPagamento,
            StatusPedidoEnum statusPedido)
        {
            try
            {
                // Both first-copy methods post to {urlBase}/pedido/cartao/novo with the same item
                // fields. They differ only in where the status value comes from.
                string urlPath = $"{urlBase}/pedido/cartao/novo";
                var httpMethod = HttpMethod.Post;

                // The request is an itensPedidos list with a single item. restId is always 0 here,
                // whereas SolicitarSegundaVia sends the caller's restriction id in that field.
                var payload =
                    new
                    {
                        itensPedidos = new List<dynamic>()
                    {
                        new
                        {
                            // Order type and status are sent as each enum's service code. A null
                            // formaPagamento sends tipoPagamentoId 0 instead of failing.
                            UsuId = usuId,
                            usuIdSistema = UsuarioSistema,
                            orgId = orgId,
                            carId = id,
                            restId = 0,
                            itemValor = ValorServico,
                            taxa = Taxa,
                            operacaoTaxa = operacaoTaxa,
                            tipPedido = TipoPedido.CodigoMelnoza,
                               tipoPagamentoId = formaPagamento?.Codigo ?? 0,
                            statusPedido = statusPedido.CodigoMelnoza
                        }
                    }
                    };

                using (var _client = new AsyncRestClient<SolicitarPrimeiraViaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    // Only a missing response throws. Any code the server returns, including 400,
                    // comes back inside the DTO, so callers must check codigo themselves.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return new SolicitarPrimeiraViaDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem,
                        pedidos = response.pedidos
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<SolicitarPrimeiraViaDTO> SolicitarPrimeiraViaParaAprovacao(
            string urlBase,
            PracaSegurancaDTO pracaSeguranca,
            int usuId,
            int UsuarioSistema,
            int orgId,
            int id,
            double ValorServico,
            double Taxa,
            int operacaoTaxa,
            TipoPedidoEnum TipoPedido,
            FormaPagamentoEnum formaPagamento,
            StatusPedidoEnum statusPedido)
        {
            try
            {
                string urlPath = $"{urlBase}/pedido/cartao/novo";
                var httpMethod = HttpMethod.Post;

                // Same shape as SolicitarPrimeiraVia, but the status is taken from
                // StatusPedidoEnum.AguardarAprovacao and uses its Codigo property, where
                // SolicitarPrimeiraVia sends the service code of the status passed in.
                var payload =
                    new
                    {
                        itensPedidos = new List<dynamic>()
                    {
                        new
                        {
                            UsuId = usuId,
                            usuIdSistema = UsuarioSistema,
                            orgId = orgId,
                            carId = id,
                            restId = 0,
                            itemValor = ValorServico,
                            taxa = Taxa,
                            operacaoTaxa = operacaoTaxa,
                            tipPedido = TipoPedido.CodigoMelnoza,
                               tipoPagamentoId = formaPagamento?.Codigo ?? 0,
                            statusPedido = StatusPedidoEnum.AguardarAprovacao.Codigo
                        }
                    }
                    };

                using (var _client = new AsyncRestClient<SolicitarPrimeiraViaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    // As with SolicitarPrimeiraVia, there is no code check: success or failure
                    // reaches the caller only through codigo and mensagem.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return new SolicitarPrimeiraViaDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem,
                        pedidos = response.pedidos
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <inheritdoc />
        public async Task<SolicitarSegundaViaDTO> SolicitarSegundaVia(string urlBase, PracaSegurancaDTO pracaSeguranca, int usuId, int UsuarioSistema, int orgId, int id, int idRestricao, double ValorServico, double Taxa, int operacaoTaxa, int formaPagamento, string cpf)
        {
            try
            {
                // Posts to the segundavia endpoint; a first copy goes to cartao/novo instead.
                string urlPath = $"{urlBase}/pedido/cartao/segundavia";
                var httpMethod = HttpMethod.Post;

                var payload =
                    new
                    {
                        itensPedidos = new List<dynamic>()
                    {
                        new
                        {
                            // restId carries idRestricao, and formaPagamento is sent directly as
                            // the integer tipoPagamentoId. The cpf argument travels as
                            // doCartaoAtual, and no order type or status is sent.
                            UsuId = usuId,
                            usuIdSistema=UsuarioSistema,
                            orgId=orgId,
                            carId=id,
                            restId = idRestricao,
                            itemValor=ValorServico,
                            taxa=Taxa,
                            operacaoTaxa=operacaoTaxa,
                            tipoPagamentoId=formaPagamento,
                            doCartaoAtual=cpf
                        }
                    }
                    };

                using (var _client = new AsyncRestClient<SolicitarSegundaViaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    // Only a missing response throws. Codes and messages from the server,
                    // including errors, are passed back in the DTO unchanged.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return new SolicitarSegundaViaDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem,
                        pedidos = response.pedidos
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<ConfirmarPagamentoRecargaDTO> ConfirmarPagamento(
            string urlBase,
            PracaSegurancaDTO pracaSeguranca,
            int pedidoId,
            string tokenPagamento)
        {
            try
            {
                string urlPath = $"{urlBase}/pedido";
                // A PUT on the same {urlBase}/pedido path that SalvarPedidoRecarga POSTs to. It
                // confirms payment of an existing order instead of creating one.
                var httpMethod = HttpMethod.Put;
                // The payment token is sent with the order id under pedId, with mapInterno set the
                // same way as when orders are listed.
                var payload = new
                {
                    pedId = pedidoId,
                    token = tokenPagamento,
                    mapInterno = true
                };

                // Reuses the order-list response type, but only its code and message are read.
                using (var _client = new AsyncRestClient<ListarPedidosRecargaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (response?.Codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Sucesso is true only for 200 or 201. A 202 passes the check above but
                    // returns Sucesso false, so callers should read Sucesso rather than treat
                    // every returned DTO as a confirmed payment.
                    return new ConfirmarPagamentoRecargaDTO
                    {
                        Sucesso = response.Codigo == 200 ||
                                  response.Codigo == 201,
                        codigo = response.Codigo,
                        mensagem = response.Mensagem
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<SolicitarBloqueioCartaoDTO> SolicitarBloqueioCartao(
            string urlBase,
            PracaSegurancaDTO pracaSeguranca,
            int usuId,
            int UsuarioSistema,
            int carId,
            int idRestricao,
            string descricaoRestricao,
            double ValorServico,
            double Taxa,
            int operacaoTaxa,
            int formaPagamento
            )
        {
            try
            {
                // Blocks a card by posting to usuariocartao/restrito and not to the order
                // endpoints.
                string urlPath = $"{urlBase}/usuariocartao/restrito";
                var httpMethod = HttpMethod.Post;

                // Unlike the card-copy requests, this payload is flat, with no itensPedidos list.
                // formaPagamento is sent under pendenciaIdSindic, and the restriction is sent both
                // as its id and as its description.
                var payload = new
                {
                    usuId = usuId,
                    usuIdSistema = UsuarioSistema,
                    carId = carId,
                    restId = idRestricao,
                    descricaoRestricao = descricaoRestricao,
                    valorServico = ValorServico,
                    taxa = Taxa,
                    operacaoTaxa = operacaoTaxa,
                    pendenciaIdSindic = formaPagamento
                };

                using (var _client = new AsyncRestClient<SolicitarBloqueioCartaoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    // Only a missing response throws. Code, message and pedidoId are handed back
                    // for the caller to judge.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return new SolicitarBloqueioCartaoDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem,
                        pedidoId = response.pedidoId
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<ICollection<MotivosRestricoesCartoesDTO>> MotivosRestricoesCartoes(string urlBase,
            PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                // A GET on usuariocartao/restricao lists the restriction reasons; their ids are
                // the kind of value passed as idRestricao to SolicitarSegundaVia and
                // SolicitarBloqueioCartao.
                string urlPath = $"{urlBase}/usuariocartao/restricao";
                var httpMethod = HttpMethod.Get;
                using (var _client = new AsyncRestClient<MotivosRestricoesCartoesDTOResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (response?.codigo == 400)
                    {
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? MelnozaRestServices.GenericErrorMessage);
                    }

                    // Uses the wider accepted set, 200 to 202 and 210 to 212, with the lower-case
                    // codigo field.
                    if (!response.codigo.Equals(200) &&
                        !response.codigo.Equals(201) &&
                        !response.codigo.Equals(202) &&
                        !response.codigo.Equals(210) &&
                        !response.codigo.Equals(211) &&
                        !response.codigo.Equals(212))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // The restricoes collection is returned as received and may be null.
                    return response.restricoes;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ExtratoUsuarioDTO>> ExtratoUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string UsuarioId)
        {
            try
            {
                // UsuarioId is placed directly into the path segment before /extrato.
                string urlPath = $"{urlBase}/usuariocartao/{UsuarioId}/extrato";
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ExtratoUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    // Only a missing response throws. The events are returned whatever the code,
                    // and the result may be null.
                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return response?.eventos;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        #region SEGURANÇA

        /// <summary>
        /// Uploads a person's photo: the raw bytes go under image together with pesId, by POST to
        /// usuario/foto. Codes outside 200 to 202 raise the generic RestException, with no server
        /// text even for a 400.
        /// </summary>
        public async Task<FotoDTO> salvarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long PesId, byte[] Foto)
        {
            try
            {
                string urlPath = $"{urlBase}/usuario/foto";
                var httpMethod = HttpMethod.Post;
                var payload = new
                {
                    image = Foto,
                    pesId = PesId
                };

                using (var _client = new AsyncRestClient<SalvarFotoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, payload, Headers, sendObjectAsJson: false);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return new FotoDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Fetches the photo for a person id by GET on usuario/foto/{PesId}. It shares its response
        /// type with salvarFoto and in addition reads photo.image.
        /// </summary>
        public async Task<FotoDTO> buscarFoto(string urlBase, PracaSegurancaDTO pracaSeguranca, long PesId)
        {
            try
            {
                string urlPath = $"{urlBase}/usuario/foto/{PesId}";
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<SalvarFotoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // If the reply has no photo object, reading photo.image throws
                    // NullReferenceException, which propagates like any other error.
                    return new FotoDTO
                    {
                        codigo = response.Codigo,
                        mensagem = response.Mensagem,
                        foto = response.photo.image
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Looks up the person id for a user id via usuario/pessoa/{usuId}. The long usuId goes
        /// into the path, while the id returned is narrowed to int.
        /// </summary>
        public async Task<PesIdDTO> consultarPesId(string urlBase, PracaSegurancaDTO pracaSeguranca, long usuId)
        {
            try
            {
                string urlPath = $"{urlBase}/usuario/pessoa/{usuId}";
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarPesIdResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202) &&
                        !response.Codigo.Equals(210) &&
                        !response.Codigo.Equals(211) &&
                        !response.Codigo.Equals(212))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Convert.ToInt32 narrows usuario.pesID, so a value beyond the int range
                    // throws OverflowException. A missing usuario object throws
                    // NullReferenceException.
                    return new PesIdDTO
                    {
                        id = Convert.ToInt32(response.usuario.pesID)
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        #endregion

        /// <inheritdoc />
        public async Task<ValorServicoDTO> ValorServico(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido)
        {
            try
            {
                // Example: if the order type's service code is 3, the request goes to
                // {urlBase}/pedido/valorServico/3.
                string urlPath = $"{urlBase}/pedido/valorServico/{tipoPedido.CodigoMelnoza}";
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultaValorServicoReponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Uses the wider accepted set; any other code raises the generic message.
                    if (!response.Codigo.Equals(200) &&
                        !response.Codigo.Equals(201) &&
                        !response.Codigo.Equals(202) &&
                        !response.Codigo.Equals(210) &&
                        !response.Codigo.Equals(211) &&
                        !response.Codigo.Equals(212))
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // valor and hasValor are both copied exactly as received.
                    return new ValorServicoDTO
                    {
                        valor = response.valor,
                        hasValor = response.hasValor
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Asks whether a user is in the frequent list by GET on
        /// usuario/usuario-frequente/{usuarioId}. Only a missing response throws, so the bool
        /// returned is the reply's frequente flag whatever the code.
        /// </summary>
        public async Task<bool> ListaFrequente(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId)
        {
            try
            {
                string urlPath = $"{urlBase}/usuario/usuario-frequente/" + usuarioId;
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ListaFrequenteResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    return response.frequente;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Reads the general parameter behind the frequent list. A missing response raises a fixed
        /// connection message instead of the base class's generic one.
        /// </summary>
        public async Task<ConsumerParameterDTO> ParamListaDeFrequentes(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                string urlPath = $"{urlBase}/usuario/verificar-lista-frequente";
                var httpMethod = HttpMethod.Get;

                // This pre-built DTO is used only when parametroGeral is absent. It is then
                // returned with active false and with id and value left at their type defaults.
                ConsumerParameterDTO consumerParameterDTO = new ConsumerParameterDTO();
                using (var _client = new AsyncRestClient<ConsumerParameterResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException("Não foi possivel estabelecer uma conexão com o servidor. Tente novamente mais tarde.");
                    }

                    // A missing parametroGeral is treated as the feature being inactive, not as an
                    // error, so callers always get a DTO once a response arrives.
                    if (response.parametroGeral == null)
                    {
                        consumerParameterDTO.active = false;
                        return consumerParameterDTO;
                    }

                    return new ConsumerParameterDTO
                    {
                        id = response.parametroGeral.id,
                        active = response.parametroGeral.active,
                        value = response.parametroGeral.value
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Lists the charges of an order by GET on pedido/cobranca/{pedidoId}.
        /// </summary>
        public async Task<ICollection<CobrancaDTO>> buscarCobrancaDoPedido(string urlBase, PracaSegurancaDTO pracaSeguranca, long pedidoId)
        {
            try
            {
                string urlPath = $"{urlBase}/pedido/cobranca/{pedidoId}";
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<buscarCobrancaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // On a 400 the server's mensagem becomes the exception text. Every other code,
                    // not just the 2xx codes, returns cobrancas, which may be null.
                    if (response.codigo == 400)
                    {
                        throw new RestException(response.mensagem.ToString());
                    }

                    return response.cobrancas;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Same flow as ParamListaDeFrequentes, using the same response type and null handling, but
        /// against pedido/verificar-area-prioritaria.
        /// </summary>
        public async Task<ConsumerParameterDTO> VerificarAreaPrioritaria(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                string urlPath = $"{urlBase}/pedido/verificar-area-prioritaria";
                var httpMethod = HttpMethod.Get;

                ConsumerParameterDTO consumerParameterDTO = new ConsumerParameterDTO();
                using (var _client = new AsyncRestClient<ConsumerParameterResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException("Não foi possivel estabelecer uma conexão com o servidor. Tente novamente mais tarde.");
                    }

                    if (response.parametroGeral == null)
                    {
                        consumerParameterDTO.active = false;
                        return consumerParameterDTO;
                    }

                    return new ConsumerParameterDTO
                    {
                        id = response.parametroGeral.id,
                        active = response.parametroGeral.active,
                        value = response.parametroGeral.value
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Fetches the user name, organisation name and justificativa recorded for a first-copy
        /// order item, by GET on usuariosistema/{usuId}/pedido-primeira-via/{itemPedidoId}.
        /// </summary>
        public async Task<StatusPrimeiraViaDTO> VerificarStatusPrimeiraVia(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuId, string itemPedidoId)
        {
            try
            {
                var statusPrimeiraViaDTO = new StatusPrimeiraViaDTO();
                string urlPath = $"{urlBase}/usuariosistema/" + usuId + "/pedido-primeira-via/" + itemPedidoId;
                var httpMethod = HttpMethod.Get;

                using (var _client = new AsyncRestClient<StatusPrimeiraViaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var response = await _client.SendAsync(httpMethod, urlPath, Headers);

                    if (response == null)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }

                    // Only exactly 200 passes here, which is stricter than the 200 to 202 range
                    // used elsewhere; a 201, for example, raises the generic RestException.
                    if (response.codigo != 200)
                    {
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);
                    }
                    return new StatusPrimeiraViaDTO
                    {
                        nomeUsuario = response.nomeUsuario,
                        nomeOrg = response.nomeOrg,
                        justificativa = response.justificativa
                    };
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <inheritdoc />
        public async Task<string> verificarFoto(string photoBase64)
        {
            var App = "APP_ID_PLACEHOLDER";
            // Unlike every other method, this one catches exceptions and returns them as a string,
            // so a transport failure never throws. Callers receive "OK", "FALSE" or text beginning
            // with "Erro: " and must compare strings.
            try
            {
                // Construir a mensagem SOAP
                string soapRequest = $@"<?xml version=""1.0"" encoding=""UTF-8""?>
                        <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/""
                                          xmlns:ws=""http://ws.melnoza.example/"">
                            <soapenv:Header/>
                            <soapenv:Body>
                                <ws:getImageStatusWithStream>
                                    <arg0>{photoBase64}</arg0>
                                    <arg1>{App}</arg1>
                                </ws:getImageStatusWithStream>
                            </soapenv:Body>
                        </soapenv:Envelope>";

                // A fresh HttpClient is created for each call, carrying neither the bearer token
                // nor the shared Headers the REST methods use. The using block disposes it once
                // the reply has been handled.
                using (HttpClient client = new HttpClient())
                {
                    // The SOAPAction header names the same operation as the body element
                    // getImageStatusWithStream; SOAP 1.1 endpoints use this header to dispatch the
                    // request.
                    client.DefaultRequestHeaders.Add("SOAPAction", "http://ws.melnoza.example/getImageStatusWithStream");

                    // Sent as text/xml in UTF-8, which matches the encoding declared in the
                    // envelope's XML prolog, as SOAP 1.1 expects.
                    var content = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
                    HttpResponseMessage response = await client.PostAsync("http://203.0.113.30:21024/facesvalidationservice", content);

                    // Success is judged by the HTTP status alone. The SOAP body is only written to
                    // the console, so any 2xx reply returns "OK" whatever the body says.
                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("Resposta do serviço SOAP: " + await response.Content.ReadAsStringAsync());

                        return "OK";
                    }
                    else
                    {
                        // Any status outside 2xx returns "FALSE". This includes a SOAP fault,
                        // which SOAP 1.1 services send with status 500.
                        Console.WriteLine("Erro na requisição: " + response.StatusCode);
                        return "FALSE";
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("Exceção ao fazer a requisição: " + ex.Message);
                // The exception message is embedded after "Erro: ", so the returned text depends
                // on the exception and is never exactly "OK" or "FALSE".
                return "Erro: " + ex.Message;
            }
        }
    }
}
