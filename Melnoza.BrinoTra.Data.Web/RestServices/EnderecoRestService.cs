/*
 * Reads address reference data, both the states and the cities of a state, from the REST API. Both
 * queries use the Authorization value from pracaSeguranca as basic auth. Unlike the card service,
 * they do not send the inherited Headers. A null result or a false _success flag becomes a
 * RestException with GenericErrorMessage.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class EnderecoRestService : MelnozaRestServices, IEnderecoRestService
    {
        #region Métodos Assincronos
        public async Task<ICollection<EstadoDTO>> ConsultarEstados(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                string endpoint = urlBase + "/endereco/estado";
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarEstadosResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(method, endpoint);
                    if ((result == null) || (!result._success))
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    return result.estados;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// This overload passes a null cidadeId, so the URL filters by state only.
        /// </summary>
        public async Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId)
        {
            return await ConsultarCidades(urlBase, pracaSeguranca, estadoId, null);
        }

        public async Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId, string cidadeId)
        {
            try
            {
                // Only null selects the state-only query, so an empty cidadeId still adds an empty
                // id parameter. Example: estadoId 26 and cidadeId "3550" give
                // "{urlBase}/endereco/cidade?id=3550&estado=26".
                string endpoint = cidadeId == null ? string.Format("{0}/endereco/cidade?estado={1}", urlBase, estadoId) : string.Format("{0}/endereco/cidade?id={1}&estado={2}", urlBase, cidadeId, estadoId);
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarCidadesResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);
                    var result = await _client.SendAsync(method, endpoint);
                    if ((result == null) || (!result._success))
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    return result.cidades;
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
