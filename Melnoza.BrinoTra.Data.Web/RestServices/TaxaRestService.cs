/*
 * Calls a remote REST API to list and calculate order fees, with one GET for the fee list and two
 * POSTs that calculate a fee from a total and item values. Each call opens its own
 * AsyncRestClient, sets it up with the caller's auth token, and sends the request with the shared
 * Headers. Every response is checked the same way: a null response fails with GenericErrorMessage,
 * a codigo of 400 fails with the server's own text, and any codigo other than 200, 201 or 202
 * fails with the generic text. ConsultarTaxas rethrows every failure to the caller. Both calculate
 * methods turn any failure into a zero fee.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class TaxaRestService : MelnozaRestServices, ITaxaRestService
    {
        /// <summary>
        /// Returns the fees for one order type, whose CodigoMelnoza becomes the last path segment.
        /// </summary>
        public async Task<IEnumerable<TaxaDTO>> ConsultarTaxas(string urlBase, PracaSegurancaDTO pracaSeguranca, TipoPedidoEnum tipoPedido)
        {
            // Every exception, including the RestExceptions thrown below, reaches the caller
            // because the catch rethrows it.
            try
            {
                // For example, a urlBase ending in "/v1" and a CodigoMelnoza of 3 give a resource
                // ending in "/v1/pedido/taxa/3".
                string resource = urlBase + "/pedido/taxa/" + tipoPedido.CodigoMelnoza;

                HttpMethod httpMethod = HttpMethod.Get;

                // The client is disposed when the using block ends, including when one of the
                // checks below throws.
                using (AsyncRestClient<ConsultarTaxasResponseDTO> _client = new AsyncRestClient<ConsultarTaxasResponseDTO>())
                {
                    // A null pracaSeguranca throws a NullReferenceException here, which the catch
                    // below rethrows.
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);

                    var response = await _client.SendAsync(httpMethod, resource, Headers);

                    if (response == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    if (response.codigo == 400)
                    {
                        // The first error's description is used. GenericErrorMessage replaces it
                        // when errors is null or empty, or when that description is null.
                        throw new RestException(response.errors?.FirstOrDefault()?.description ?? GenericErrorMessage);
                    }

                    // Only 200, 201 and 202 count as success, so a codigo such as 404 or 500 gets
                    // the generic message.
                    if (!response.codigo.Equals(200) && !response.codigo.Equals(201) && !response.codigo.Equals(202))
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return response?.Taxas;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Works like CalcularTaxasPorTipoPagamento but always sends tipoPagamento as 0.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxas(string urlBase, PracaSegurancaDTO pracaSeguranca, double valorTotal, ICollection<double> valorItens, TipoPedidoEnum tipoPedido, int? cartaoTipoId)
        {
            try
            {
                string resource = urlBase + "/pedido/taxanewcalc";

                HttpMethod httpMethod = HttpMethod.Post;

                // The anonymous object's member names become the request body's field names.
                var body = new { valorTotal, valorItens, tipoPedido = tipoPedido.CodigoMelnoza, cartaoTipoId, tipoPagamento = 0 };

                using (AsyncRestClient<CalcularTaxaResponseDTO> _client = new AsyncRestClient<CalcularTaxaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);

                    var response = await _client.SendAsync(httpMethod, resource, body, Headers, false);

                    if (response == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    if (response.codigo == 400)
                    {
                        // This message never reaches the caller, because the catch below swallows
                        // every exception.
                        throw new RestException(response.mensagem);
                    }

                    if (!response.codigo.Equals(200) && !response.codigo.Equals(201) && !response.codigo.Equals(202))
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // Copies only mensagem, valorTaxa and detalhes from the response into a new
                    // result.
                    return new TaxaCalculadaDTO() { mensagem = response.mensagem, valorTaxa = response.valorTaxa, detalhes = response.detalhes };
                }
            }
            catch (Exception)
            {
                // On any failure the caller gets an empty message, a fee of 0 and an empty details
                // list. This looks the same as a successful call that returned no fee.
                return new TaxaCalculadaDTO() { mensagem = "", valorTaxa = 0, detalhes = new List<DetalheTaxaDTO>() };
            }
        }

        /// <summary>
        /// Sends the caller's tipoPagamento as given and otherwise builds the same request and runs
        /// the same checks as CalcularTaxas.
        /// </summary>
        public async Task<TaxaCalculadaDTO> CalcularTaxasPorTipoPagamento(string urlBase, PracaSegurancaDTO pracaSeguranca, double valorTotal, ICollection<double> valorItens, TipoPedidoEnum tipoPedido, int? cartaoTipoId, int tipoPagamento)
        {
            try
            {
                string resource = urlBase + "/pedido/taxanewcalc";

                HttpMethod httpMethod = HttpMethod.Post;

                var body = new { valorTotal, valorItens, tipoPedido = tipoPedido.CodigoMelnoza, cartaoTipoId, tipoPagamento };

                using (AsyncRestClient<CalcularTaxaResponseDTO> _client = new AsyncRestClient<CalcularTaxaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);

                    var response = await _client.SendAsync(httpMethod, resource, body, Headers, false);

                    if (response == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    if (response.codigo == 400)
                    {
                        // A 400 response throws with the server's mensagem, but the catch below
                        // turns this into the zero-fee result.
                        throw new RestException(response.mensagem);
                    }

                    if (!response.codigo.Equals(200) && !response.codigo.Equals(201) && !response.codigo.Equals(202))
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new TaxaCalculadaDTO() { mensagem = response.mensagem, valorTaxa = response.valorTaxa, detalhes = response.detalhes };
                }
            }
            catch (Exception)
            {
                // Any failure, including a null pracaSeguranca or a failed status check, returns
                // this zero-fee result instead of throwing.
                return new TaxaCalculadaDTO() { mensagem = "", valorTaxa = 0, detalhes = new List<DetalheTaxaDTO>() };
            }
        }
    }
}
