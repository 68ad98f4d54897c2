/*
 * Fetches records from a REST endpoint by HTTP GET, either the whole list at {urlBase}/praca or
 * one record at {urlBase}/praca/{id}. Both methods fill the inherited Headers collection with the
 * PIN and device headers before each call and send through a new AsyncRestClient that is disposed
 * afterwards. They accept status codes 200, 201 and 202, and turn a null response or any other
 * code into a RestException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class PracaRestService : MelnozaRestServices, IPracaRestService
    {
        public async Task<IEnumerable<PracaDTO>> ListarPracas(string urlBase, string pin, string deviceId)
        {
            try
            {
                var url = $"{urlBase}/praca";
                var method = HttpMethod.Get;

                // Clearing first keeps header values from the previous call out of this request.
                Headers.Clear();
                Headers.Add("X-PIN-ID", pin);
                Headers.Add("X-UUID", deviceId);
                
                using (var _client = new AsyncRestClient<ListarPracaResponseDTO>())
                {
                    _client.InitializeHttpClient();
                    var response = await _client.SendAsync(method, url, Headers);
                    if (response == null) throw new RestException(GenericErrorMessage);
                    // A 400 reports the first error's description when the body has one, so an
                    // empty or missing errors list falls back to GenericErrorMessage.
                    if (response.codigo == 400) throw new RestException(response.errors?.FirstOrDefault()?.description ?? GenericErrorMessage);
                    // The empty branches mark the accepted codes; any code other than 200, 201 or
                    // 202 reaches the final throw.
                    if (response.codigo.Equals(200)) { }
                    else if (response.codigo.Equals(201)) { }
                    else if (response.codigo.Equals(202)) { }
                    else throw new RestException(GenericErrorMessage);

                    return response?.pracas;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<PracaDTO> BuscarPraca(string urlBase, string pin, string deviceId, int pracaId)
        {
            try
            {
                var url = $"{urlBase}/praca/{pracaId}";
                var method = HttpMethod.Get;

                Headers.Clear();
                Headers.Add("X-PIN-ID", pin);
                Headers.Add("X-UUID", deviceId);
                
                // The single-record call reads the same response type that ListarPracas uses.
                using (var _client = new AsyncRestClient<ListarPracaResponseDTO>())
                {
                    _client.InitializeHttpClient();
                    var response = await _client.SendAsync(method, url, Headers);
                    if (response == null) throw new RestException(GenericErrorMessage);
                    if (response.codigo == 400) throw new RestException(response.errors?.FirstOrDefault()?.description ?? GenericErrorMessage);
                    if (response.codigo.Equals(200)) { }
                    else if (response.codigo.Equals(201)) { }
                    else if (response.codigo.Equals(202)) { }
                    else throw new RestException(GenericErrorMessage);

                    // Prefers the single praca field and falls back to the first item of pracas,
                    // giving null if both are missing or the list is empty.
                    return response?.praca ?? response?.pracas?.FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
