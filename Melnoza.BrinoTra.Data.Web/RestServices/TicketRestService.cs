/*
 * Wraps a remote HTTP API for ticket orders, ticket issuing, line rates, vehicle lookups, refunds,
 * payments and order rescheduling, and maps each response onto the business DTOs. Nearly every
 * method follows the same path. It builds a URL from baseUrl plus an endpoint, with either a query
 * string or an anonymous-object body, and opens a fresh AsyncRestClient typed to that endpoint's
 * response. It sets basic authentication from pracaSeguranca.Authorization, sends the request with
 * the shared Headers, then copies the result into a DTO or throws RestException. A few methods
 * return a substitute value instead of throwing, as noted at each. No state is kept between calls
 * apart from the inherited Headers and message members, so the methods have no required call
 * order.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Web;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    /// <summary>
    /// Headers, GenericErrorMessage and NotFoundMessage are used unqualified throughout and come
    /// from the MelnozaRestServices base. How success is judged differs by response type. Some
    /// methods test _success, one tests Success, and a few test _Success. Others look only at
    /// responseCode or statusCode. When adding a method, copy the check that matches its response
    /// DTO.
    /// </summary>
    public class TicketRestService : MelnozaRestServices, ITicketRestService
    {
        /// <summary>
        /// Lists the user's orders from the last 31 days up to the end of today, optionally
        /// narrowed by transport type, order id and ticket id. Each optional filter becomes an
        /// "&amp;name=value" fragment or an empty string. The fragments are concatenated after
        /// systemUserId in a fixed order, so the URL carries only the filters that were given.
        /// </summary>
        public async Task<IEnumerable<PedidoTicketBarcasDTO>> ConsultarPedidosTickets(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, bool refund, string tipoTransporte, string pedidoId = "", string ticketId = "")
        {
            try
            {
                // When refund is true the type filter is left out, so orders of every type are
                // requested. Otherwise only orders whose type matches the TICKET member's
                // Descricao are requested.
                var type = refund ? string.Empty : $"&type={TipoPedidoTicketEnum.TICKET.Descricao}";
                // Null, empty or whitespace-only input leaves the filter out entirely, rather than
                // sending a parameter with no value. The same rule applies to pedidoId and
                // ticketId on the next two lines.
                var idTransporte = !string.IsNullOrEmpty(tipoTransporte) && !string.IsNullOrWhiteSpace(tipoTransporte) ? $"&tipoTransporte={tipoTransporte}" : string.Empty;
                var id = !string.IsNullOrEmpty(pedidoId) && !string.IsNullOrWhiteSpace(pedidoId) ? $"&id={pedidoId}" : string.Empty;
                var idTicket = !string.IsNullOrEmpty(ticketId) && !string.IsNullOrWhiteSpace(ticketId) ? $"&ticketId={ticketId}" : string.Empty;

                // Both ends of the window come from the local clock, so the day boundaries follow
                // this machine's time zone, even though the timestamps built below end in Z.
                var dtFin = DateTime.Now;
                var dateFin = dtFin.ToShortDateString();
                var dateSplitFin= dateFin.Split('/');
                // This assumes the current culture prints short dates as day/month/year with '/'
                // separators. The three pieces are reversed into year-month-day, as the start date.
                dateFin = dateSplitFin[2] + "-" + dateSplitFin[1] + "-" + dateSplitFin[0];

                // The start date is built by a different route from the end date but must end up
                // in the same year-month-day form, because both are spliced into timestamps the
                // same way.
                var dataInicio = DateTime.Now;
                // Stepping back 31 days makes the window cover the 31 previous days plus today.
                dataInicio = dataInicio.AddDays(-31);
                // Under the current culture, DateTime.ToString() gives the date, a space and then
                // the time. Keeping the part before the first space and splitting it on '/' yields
                // the same three date pieces that dateFin was split into.
                var dateInicio = dataInicio.ToString().Split(' ')[0].Split('/');
                // The pieces are joined in reverse order with spaces, and the spaces are then
                // turned into hyphens. This gives the same year-month-day text as dateFin, for
                // example pieces [day, month, year] become "year-month-day".
                var dateInicial = dateInicio[2] + " " + dateInicio[1] + " " + dateInicio[0];
                dateInicial = dateInicial.Replace(' ', '-');

                // Midnight on the start day and 23:59:59 on the end day make both boundary days
                // inclusive.
                var saleData = "&saleDate=" + dateInicial + "T00:00:00.000Z";
                var dateEnd = "&endDate=" + dateFin + "T23:59:59.000Z";


                // Values are inserted exactly as passed, with no URL encoding. For a user id of 42
                // with refund true and no other filters, the URL is baseUrl +
                // "/order?systemUserId=42&saleDate=...T00:00:00.000Z&endDate=...T23:59:59.000Z".
                var uri = baseUrl + "/order?systemUserId=" + usuarioId + idTransporte + type + id + idTicket + saleData + dateEnd;


                var httpMethod = System.Net.Http.HttpMethod.Get;

                // Each call creates its own client and disposes it at the end of the using block.
                // Authorization must be initialized before SendAsync, because the client carries
                // the basic-auth credentials for that single request.
                using (var _client = new AsyncRestClient<ConsultarPedidoTicketBarcasResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, uri, Headers);

                    // A missing result and an unsuccessful one end in the same generic
                    // RestException, so callers cannot tell a transport failure from a rejected
                    // request.
                    if (result == null || !result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // This response type exposes its list as Values, while most other list
                    // responses in this class use values.
                    return result?.Values;
                }


            }
            catch (Exception ex)
            {
                // Every method wraps its work in the same catch block, which passes any exception,
                // including the RestException raised above, back to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Fetches a user's ticket statement from the point-of-sale extract endpoint.
        /// tipoTransporte is the only optional filter and follows the same rule: null or blank
        /// input omits it.
        /// </summary>
        public async Task<IEnumerable<ItemExtratoTicketDTO>> ExtratoTickets(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string tipoTransporte)
        {
            try
            {

                var idTransporte = !string.IsNullOrEmpty(tipoTransporte) && !string.IsNullOrWhiteSpace(tipoTransporte) ? $"&tipoTransporte={tipoTransporte}" : string.Empty;
                // Unlike the order listing, the user goes out as userId rather than systemUserId,
                // and no date window is sent.
                var uri = baseUrl + "/point-of-sale-event/extract?userId=" + usuarioId + idTransporte;

                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ExtratoTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, uri, Headers);

                    // Same failure rule as the order listing: a null or unsuccessful result raises
                    // the generic RestException.
                    if (result == null || !result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return result?.values;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overload that filters by line code only. It forwards to the four-parameter overload with
        /// a null card type.
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha = null)
        {
            try
            {
                // With four arguments only the four-parameter overload matches, so this call
                // cannot resolve back to this method or to the card-type overload.
                return await this.ConsultarLinhasTarifas(baseUrl, pracaSeguranca, linha, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overload that filters by card type only. It forwards to the four-parameter overload with
        /// a null line code.
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, int? tipoCartao = null)
        {
            try
            {
                return await this.ConsultarLinhasTarifas(baseUrl, pracaSeguranca, null, tipoCartao);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the line-rates query from whichever of line code and card type were given. An
        /// absent filter contributes an empty string to WebTools.BuildQueryString. Its result is
        /// appended straight after "/lineRates", with no separator added here.
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifas(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha = null, int? tipoCartao = null)
        {
            try
            {
                // A null, empty or whitespace line code is left out, in the same way as the
                // optional filters of the order listing.
                var linhaQuery = !string.IsNullOrEmpty(linha) && !string.IsNullOrWhiteSpace(linha) ? $"code={linha}" : string.Empty;
                // For example, a tipoCartao of 3 gives "cardTypeId=3", while null leaves the
                // card-type filter out.
                var cartaoQuery = tipoCartao.HasValue ? string.Format("cardTypeId={0}", tipoCartao.Value) : string.Empty;
                var query = WebTools.BuildQueryString(linhaQuery, cartaoQuery);

                var url = new StringBuilder(baseUrl + "/lineRates" + query);
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarLinhaTarifaResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url.ToString(), Headers);

                    // A null or unsuccessful result throws the generic RestException. Otherwise
                    // the rate list is returned as deserialized.
                    if (result == null || !result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return result?.values ;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Queries the same rate data on the "/lineRates/tipo-linhas" endpoint, sending linhas as a
        /// single idsLinhas value. Only null omits a filter here. An empty string still sends
        /// "cardTypeId=" or "idsLinhas=" with no value, unlike the blank checks in the overloads
        /// above.
        /// </summary>
        public async Task<IEnumerable<LinhaTarifaDTO>> ConsultarLinhasTarifasPorTipo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linhas, string tipoCartao)
        {

            try
            {
                var cartaoQuery = tipoCartao != null ? "cardTypeId=" + tipoCartao : string.Empty;
                // linhas goes out as one string, so any separators between several line ids must
                // already be in the caller's text.
                var idLinhas = linhas != null ? "idsLinhas=" + linhas : string.Empty;

                var query = WebTools.BuildQueryString(cartaoQuery, idLinhas);

                var url = new StringBuilder(baseUrl + "/lineRates/tipo-linhas" + query);
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarLinhaTarifaResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url.ToString(), Headers);

                    if (result == null || !result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return result?.values;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up a vehicle by plate and copies the order, trip, ticket, passenger, gratuity and
        /// complement data of the response into a VeiculoPlacaDTO.
        /// </summary>
        public async Task<VeiculoPlacaDTO> ConsultarVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string placa)
        {
            try
            {
                var url = new StringBuilder(baseUrl + "/vehicle?placa=" + placa);
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarVeiculoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url.ToString(), Headers);

                    // This response type exposes Success rather than _success.
                    if (result == null || !result.Success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // The copy is field by field. A field added to the response DTO reaches
                    // callers only if it is also added here.
                    return new VeiculoPlacaDTO { PedId = result.PedId, Valor = result.Valor, Taxa = result.Taxa, Status = result.Status, Veiculo = result.Veiculo, Viagem = result.Viagem, Ticket = result.Ticket, Passageiros = result.Passageiros, Gratuidades = result.Gratuidades, Complementos = result.Complementos };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Issues one ticket at the point of sale for a line, rate and card type, tagged with the
        /// caller's transactionId. Success is judged only by statusCode, not by a success flag.
        /// </summary>
        public async Task<GerarTicketDTO> GerarTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int idTipoCartao, string transactionId)
        {
            try
            {
                var url = baseUrl + "/point-of-sale-event/issue";
                var httpMethod = System.Net.Http.HttpMethod.Post;

                // The line code and the card type id are each nested in their own object.
                // transactionId becomes a property with the same name through the anonymous-type
                // shorthand.
                var body = new
                {
                    line = new
                    {
                        code = linha
                    },
                    rate = valor,
                    cardType = new
                    {
                        id = idTipoCartao
                    },
                    transactionId
                };

                using (var _client = new AsyncRestClient<GerarTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body , headers: Headers, asList: false);

                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // A statusCode of Erro raises NotFoundMessage, and Indisponivel raises
                    // GenericErrorMessage. Any other code, including unexpected ones, is passed
                    // back to the caller inside the DTO.
                    if (result.statusCode == (int)RequestStatusResultEnum.Erro)
                    {
                        throw new RestException(NotFoundMessage);
                    }
                    else if (result.statusCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // The DTO keeps statusCode together with the ticket data, so callers can still
                    // inspect codes that were not mapped to an exception above.
                    return new GerarTicketDTO { id = result.id, message = result.message, statusCode = result.statusCode, frame = result.frame, issueDate = result.issueDate, expirationDate = result.expirationDate };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as GerarTicket, but posts to the issueRefund endpoint. The body and the status-code
        /// mapping are duplicated, so a change to one method is not picked up by the other.
        /// </summary>
        public async Task<GerarTicketDTO> GerarTicketRefund(string baseUrl, PracaSegurancaDTO pracaSeguranca, string linha, double valor, int idTipoCartao, string transactionId)
        {
            try
            {
                var url = baseUrl + "/point-of-sale-event/issueRefund";
                var httpMethod = System.Net.Http.HttpMethod.Post;

                var body = new
                {
                    line = new
                    {
                        code = linha
                    },
                    rate = valor,
                    cardType = new
                    {
                        id = idTipoCartao
                    },
                    transactionId
                };

                using (var _client = new AsyncRestClient<GerarTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // Same mapping as GerarTicket: Erro raises NotFoundMessage and Indisponivel
                    // raises GenericErrorMessage.
                    if (result.statusCode == (int)RequestStatusResultEnum.Erro)
                    {
                        throw new RestException(NotFoundMessage);
                    }
                    else if (result.statusCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new GerarTicketDTO { id = result.id, message = result.message, statusCode = result.statusCode, frame = result.frame, issueDate = result.issueDate, expirationDate = result.expirationDate };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reissues an existing ticket by its id under a new transactionId. Besides the ticket
        /// data, the returned DTO carries imageBase64 from the response.
        /// </summary>
        public async Task<ReemitirTicketDTO> ReemitirTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string ticketId, string transactionId)
        {
            try
            {
                var url = baseUrl + "/point-of-sale-event/reissue";
                var httpMethod = System.Net.Http.HttpMethod.Post;

                var body = new
                {
                    ticketId,
                    transactionId
                };

                using (var _client = new AsyncRestClient<ReemitirTicketResponse>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // Only Indisponivel raises an exception here. An Erro code or any other code
                    // is returned inside the DTO, unlike GerarTicket.
                    if (result.statusCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new ReemitirTicketDTO { id = result.id, message = result.message, statusCode = result.statusCode, frame = result.frame, issueDate = result.issueDate, expirationDate = result.expirationDate, imageBase64 = result.imageBase64 };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the API to issue every ticket of an order and returns the tickets it created. When
        /// no result comes back, or responseCode is Indisponivel, this method returns a substitute
        /// list instead of throwing.
        /// </summary>
        public async Task<IEnumerable<TicketGeradoDTO>> GerarTicketsPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                var url = baseUrl + "/point-of-sale-event/issue/order";
                var httpMethod = System.Net.Http.HttpMethod.Post;

                var body = new
                {
                    id = pedidoId
                };

                using (var _client = new AsyncRestClient<GerarTicketsPedidoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null || result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        // The substitute holds a single ticket whose id field carries a
                        // user-facing Portuguese message. The message says the service is
                        // unavailable and the order will be processed automatically. Callers must
                        // recognise this entry rather than treat its id as a real ticket id.
                        result = new GerarTicketsPedidoResponseDTO
                        {
                            message = "O serviço de geração de ticket está indisponível no momento. Aguarde o processamento automático do pedido."
                        };
                        result.values = new List<TicketGeradoDTO>();
                        TicketGeradoDTO tck = new TicketGeradoDTO();
                        tck.id = result.message;
                        result.values.Add(tck);

                        return result.values;
                    }

                    // For any other response code, the values list is returned as deserialized,
                    // with no success-flag check.
                    return result.values;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Creates an order of quantidade tickets for one line and rate. value and tax are sent
        /// exactly as the caller passes them; nothing here derives them from the rate or the count.
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento)
        {
            try
            {
                var url = baseUrl + "/order";
                var httpMethod = System.Net.Http.HttpMethod.Post;               
                var body = new
                {
                    systemUserId = usuarioId,
                    itemCount = quantidade,
                    value = valor,
                    tax = valorTaxa,
                    paymentType = formaPagamento.Codigo,
                    items = new List<object>()
                };
                // The loop adds one item per ticket. A quantidade of 3 gives three identical
                // items, matching itemCount, while 0 or less gives an empty items list.
                for (int i = 0; i < quantidade; i++)
                {
                    body.items.Add(new
                    {
                        line = new
                        {
                            code = linhaTarifa.line.code,
                        },
                        cardType = new
                        {
                            id = (linhaTarifa.Tarifa ?? linhaTarifa.rates[0]).cardType.id
                        },
                        rate = (linhaTarifa.Tarifa ?? linhaTarifa.rates[0]).rate
                    });
                }

                using (var _client = new AsyncRestClient<SolicitarPedidoTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // Only a null result or an Indisponivel code throws. Any other code still
                    // returns the id and message.
                    if (result == null || result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    // PedidoID is the id of the newly created order.
                    return new NovoPedidoTicketDTO { PedidoID = result.id, Mensagem = result.message }; ;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates an order with exactly one item, whatever the value of quantidade, while
        /// itemCount still reports quantidade. The extra order-level cardTypeId carries
        /// tipoCartaoAvulso.
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketAvulso(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoCartaoAvulso)
        {
            try
            {
                var url = baseUrl + "/order";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                var body = new
                {
                    systemUserId = usuarioId,
                    itemCount = quantidade,
                    value = valor,
                    tax = valorTaxa,
                    paymentType = formaPagamento.Codigo,
                    items = new List<object>(),
                    cardTypeId = tipoCartaoAvulso
                };

                // The single item picks its card type and rate with the same Tarifa-or-first-rate
                // rule as the loop in SolicitarPedidoTicketOnibus.
                body.items.Add(new
                {
                    line = new
                    {
                        code = trecho.line.code,
                    },
                    cardType = new
                    {
                        id = (trecho.Tarifa ?? trecho.rates[0]).cardType.id
                    },
                    rate = (trecho.Tarifa ?? trecho.rates[0]).rate
                });

                using (var _client = new AsyncRestClient<SolicitarPedidoTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // A null result or an Indisponivel code throws; otherwise the order id and
                    // message are returned.
                    if (result == null || result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return new NovoPedidoTicketDTO { PedidoID = result.id, Mensagem = result.message }; ;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates an order tied to the trip viagem.id and to a vehicle identified by plate and
        /// model, with one vehicle item followed by passenger items.
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketHoraMarcada(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO trecho, ViagemDTO viagem, VeiculoPlacaDTO veiculoPlaca, TarifaBarcasDTO tarifaVeiculo, TarifaBarcasDTO tarifaPassageiro, int tipoCartaoHoraMarcada, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, int tipoTicketHoraMarcada)
        {
            try
            {
                var url = baseUrl + "/order";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                // The order-level cardTypeId is tipoTicketHoraMarcada, a different parameter from
                // tipoCartaoHoraMarcada, which sets the card type of each passenger item.
                var body = new
                {
                    systemUserId = usuarioId,
                    itemCount = quantidade,
                    value = valor,
                    scheduleId = viagem.id,
                    paymentType = formaPagamento.Codigo,
                    vehicle = new
                    {
                        plate = veiculoPlaca.Veiculo.Plate,
                        fabricatorModelId = veiculoPlaca.Veiculo.ModelId
                    },
                    tax = valorTaxa,
                    items = new List<object>(),
                    cardTypeId = tipoTicketHoraMarcada
                };
                // The first item is always the vehicle, priced and typed from tarifaVeiculo.
                body.items.Add(new
                {
                    line = new
                    {
                        code = trecho.line.code,
                    },
                    cardType = new
                    {
                        id = tarifaVeiculo.tipoCartaoId
                    },
                    rate = tarifaVeiculo.valorTarifa
                });
                // The other quantidade - 1 items are passengers at tarifaPassageiro's rate. A
                // quantidade of 3 gives one vehicle item plus two passenger items, three in all,
                // matching itemCount. A quantidade of 1 or less leaves only the vehicle item.
                for(int i = 0; i < quantidade - 1; i++)
                {
                    body.items.Add(new
                    {
                        line = new
                        {
                            code = trecho.line.code,
                        },
                        cardType = new
                        {
                            id = tipoCartaoHoraMarcada
                        },
                        rate = tarifaPassageiro.valorTarifa
                    });
                }

                using (var _client = new AsyncRestClient<SolicitarPedidoTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // A null result or an Indisponivel code throws; otherwise the order id and
                    // message are returned.
                    if (result == null || result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return new NovoPedidoTicketDTO { PedidoID = result.id, Mensagem = result.message }; ;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requests a refund of one ticket, sending motivo's Descricao as the reason. There are
        /// three outcomes. A missing result throws. An unsuccessful result returns a DTO carrying
        /// the API's message. A successful result returns the order id, ticket id and status.
        /// </summary>
        public async Task<RessarcimentoTicketDTO> SolicitarRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string ticketId, MotivoRessarcimentoEnum motivo)
        {
            try
            {
                var url = baseUrl + "/order/refund";
                var httpMethod = System.Net.Http.HttpMethod.Post;

                var body = new
                {
                    ticketId,
                    reason = motivo.Descricao,
                    systemUserId = usuarioId
                };

                using (var _client = new AsyncRestClient<SolicitarRessarcimentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // An unsuccessful response does not throw. The caller gets the first error
                    // description, the status and the order id, and must check them itself.
                    if (result == null || !result._success)
                    {
                        if(result == null)
                        {
                            // Only a missing result throws, with a fixed Portuguese message asking
                            // the user to try again later.
                            throw new RestException("Serviço indisponível tente novamente mais tarde.");
                        }

                        // ticketId is left unset on this path. mensagem is null when the response
                        // holds no messages.
                        return new RessarcimentoTicketDTO { mensagem = result._messages?.FirstOrDefault()?.description, status = result.status, orderId = result.orderId};
                    }


                    // On success mensagem is left unset, so a null mensagem together with a
                    // ticketId marks the accepted case.
                    return new RessarcimentoTicketDTO { orderId = result.orderId, ticketId = result.ticketId, status = result.status };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads a refund day count from the API. The count is taken from the id of the first entry
        /// in values, so the response must hold at least one entry.
        /// </summary>
        public async Task<RessarcimentoDTO> DiasRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                var url = baseUrl + "/ressarcimento";
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<RessarcimentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, headers: Headers, asList: false);

                    if (result == null || !result._success)
                    {
                        // For an unsuccessful response, the exception message is the first error
                        // description, or null when there are no messages.
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }

                    // The Indisponivel check runs only after the success flag has passed.
                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return new RessarcimentoDTO { dias = result.values.FirstOrDefault().id};



                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same request shape as DiasRessarcimento, sent to the tempoanalise endpoint. A missing or
        /// unsuccessful result returns null instead of throwing, so callers must handle a null
        /// result.
        /// </summary>
        public async Task<RessarcimentoDTO> DiasParaAnaliseRessarcimento(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                var url = baseUrl + "/ressarcimento/tempoanalise";
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<RessarcimentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, headers: Headers, asList: false);

                    if (result == null || !result._success)
                    {
                        return null;
                    }

                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    // As in DiasRessarcimento, the day count is the id of the first entry, so
                    // values must not be empty.
                    return new RessarcimentoDTO { dias = result.values.FirstOrDefault().id };



                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Registers a payment of valor with payment type formaPagamento against an order. It
        /// returns true unless the API reports a failure. A null result passes both checks below,
        /// so it also yields true.
        /// </summary>
        public async Task<bool> AdicionarPagamentoPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int formaPagamento, double valor)
        {
            try
            {
                var url = baseUrl + "/payment";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                var body = new
                {
                    orderId = pedidoId,
                    paymentType = formaPagamento,
                    value = valor
                    
                };

                using (var _client = new AsyncRestClient<AdicionarPagamentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: true);

                    // Only a result that is present but unsuccessful throws, using the API's first
                    // error description.
                    if (result != null && !result._success)
                    {
                        throw new RestException(result._messages?.FirstOrDefault()?.description);
                    }

                   

                    // An Indisponivel code throws the generic message, again only when a result is
                    // present.
                    if (result != null && result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return true;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Changes an order's status with a PUT request. statusPedido is sent exactly as given, and
        /// the API's message is returned.
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido)
        {
            try
            {
                var url = baseUrl + "/order/alterarStatus";
                var httpMethod = System.Net.Http.HttpMethod.Put;
                var body = new
                {
                    orderId = pedidoId,
                    status = statusPedido
                };
                
                using (var _client = new AsyncRestClient<AlterarStatusResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // A missing result gives the generic message. An unsuccessful result gives the
                    // API's first error description.
                    if (result == null || !result._success)
                    {
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }


                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new AlterarStatusDTO { message = result.message };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the calendar entries available for an order, querying by order id. The values
        /// collection is returned directly as deserialized.
        /// </summary>
        public async Task<ICollection<DataReagendamentoDTO>> ConsultarCalendarioReagendamento(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                var url = baseUrl + "/calendario?id=" + pedidoId;
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarCalendarioReagendamentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, headers: Headers, asList: false);

                    // Failure mapping matches AlterarStatusPedido, followed by the same
                    // Indisponivel check.
                    if (result == null || !result._success)
                    {
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }

                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return result.values;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

       

        /// <summary>
        /// Queries the vehicle endpoint by order id instead of plate. The same fields as
        /// ConsultarVeiculo are copied, plus Produtos.
        /// </summary>
        public async Task<ItensPedidoTicketVeiculoDTO> ConsultarItensPedidoParaVeiculo(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId)
        {
            try
            {
                var url = baseUrl + "/vehicle?idPedido=" + pedidoId;
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarItensPedidoParaVeiculoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, headers: Headers, asList: false);

                    // This response type exposes _Success, with a capital S.
                    if (result == null || !result._Success )
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new ItensPedidoTicketVeiculoDTO { PedId = result.PedId, Valor = result.Valor, Taxa = result.Taxa, Status = result.Status, Veiculo = result.Veiculo, Viagem = result.Viagem, Ticket = result.Ticket, Passageiros = result.Passageiros, Gratuidades = result.Gratuidades, Complementos = result.Complementos, Produtos = result.Produtos };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Moves an order to another trip, sending the user id, the order id and viagemId as
        /// IdViagemAnterior. It returns true or throws; a missing result, a failure flag and an
        /// Indisponivel code all give the same generic message.
        /// </summary>
        public async Task<bool> ReagendarPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, string pedidoId, int viagemId)
        {
            try
            {
                var url = baseUrl + "/order/reagendar";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                var body = new
                {
                    IdUsuario = usuarioId,
                    IdPedido = pedidoId,
                    IdViagemAnterior = viagemId
                };

                using (var _client = new AsyncRestClient<ReagendarPedidoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null || !result._Success || result.ResponseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return true;

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds a product with a value to an order and returns the id reported by the API. The body
        /// holds only the order id, the product id and the value.
        /// </summary>
        public async Task<AdicionarProdutoDTO> AdicionarProdutoPedidoTicket(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, int statusItemPedido, string produtoId, double valor)
        {
            try
            {
                var url = baseUrl + "/order/produto";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                var body = new
                {
                    IdPedido = pedidoId,
                    IdProduto = produtoId,
                    Valor = valor
                };

                using (var _client = new AsyncRestClient<AdicionarProdutoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // Because && binds tighter than ||, the unavailable test applies only when
                    // ResponseCode has a value. A successful response with no code passes.
                    if (result == null || !result._Success || result.ResponseCode.HasValue && result.ResponseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new AdicionarProdutoDTO { id = result.Id };

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Reads the current date and time from the API as text. The response is deserialized into
        /// ConsultarCalendarioReagendamentoResponseDTO, and its message is returned unparsed.
        /// </summary>
        public async Task<string> DataHoraAtual(string baseUrl, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                var url = baseUrl + "/ticket/horario-atual";
                var httpMethod = System.Net.Http.HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarCalendarioReagendamentoResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, headers: Headers, asList: false);

                    if (result == null || !result._success)
                    {
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }

                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    return result.message;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the same PUT body as AlterarStatusPedido to the confirmRefund endpoint, with the
        /// same failure mapping and the same returned message.
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusPedidoRessarcimentoEfetivado(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido)
        {
            try
            {
                var url = baseUrl + "/order/confirmRefund";
                var httpMethod = System.Net.Http.HttpMethod.Put;
                var body = new
                {
                    orderId = pedidoId,
                    status = statusPedido
                };


                using (var _client = new AsyncRestClient<AlterarStatusResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null || !result._success)
                    {
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }


                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new AlterarStatusDTO { message = result.message };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Sends the same PUT body to the alterarStatusItemReIssue endpoint. pedidoId goes out as
        /// orderId.
        /// </summary>
        public async Task<AlterarStatusDTO> AlterarStatusItemPedido(string baseUrl, PracaSegurancaDTO pracaSeguranca, string pedidoId, string statusPedido)
        {
            try
            {
                var url = baseUrl + "/order/alterarStatusItemReIssue";
                var httpMethod = System.Net.Http.HttpMethod.Put;
                var body = new
                {
                    orderId = pedidoId,
                    status = statusPedido
                };


                using (var _client = new AsyncRestClient<AlterarStatusResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    if (result == null || !result._success)
                    {
                        throw new RestException(result == null ? GenericErrorMessage : result._messages?.FirstOrDefault()?.description);
                    }


                    if (result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new AlterarStatusDTO { message = result.message };
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Overload of SolicitarPedidoTicketOnibus that takes itemPedidoRessarcimento. Each item
        /// carries it as orderItenIdRefus; otherwise the body matches the other overload.
        /// </summary>
        public async Task<NovoPedidoTicketDTO> SolicitarPedidoTicketOnibus(string baseUrl, PracaSegurancaDTO pracaSeguranca, string usuarioId, LinhaTarifaDTO linhaTarifa, int quantidade, double valor, double valorTaxa, FormaPagamentoEnum formaPagamento, long itemPedidoRessarcimento)
        {
            try
            {
                var url = baseUrl + "/order";
                var httpMethod = System.Net.Http.HttpMethod.Post;
                var body = new
                {
                    systemUserId = usuarioId,
                    itemCount = quantidade,
                    value = valor,
                    tax = valorTaxa,
                    paymentType = formaPagamento.Codigo,                    
                    items = new List<object>()
                };
                for (int i = 0; i < quantidade; i++)
                {
                    // Unlike the other overload, there is no fallback to rates here, so
                    // linhaTarifa.Tarifa must be set. The loop still adds one identical item per
                    // ticket, and a quantidade of 0 or less gives no items.
                    body.items.Add(new
                    {
                        line = new
                        {
                            code = linhaTarifa.line.code,
                        },
                        cardType = new
                        {
                            id = linhaTarifa.Tarifa.cardType.id
                        },
                        rate = linhaTarifa.Tarifa.rate,
                        orderItenIdRefus = itemPedidoRessarcimento
                    });
                }

                using (var _client = new AsyncRestClient<SolicitarPedidoTicketResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(httpMethod, url, body: body, headers: Headers, asList: false);

                    // A null result or an Indisponivel code throws; otherwise the order id and
                    // message are returned.
                    if (result == null || result.responseCode == (int)RequestStatusResultEnum.Indisponivel)
                    {                        
                        throw new RestException(GenericErrorMessage);
                    }


                    return new NovoPedidoTicketDTO { PedidoID = result.id, Mensagem = result.message }; ;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
