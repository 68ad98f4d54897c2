/*
 * Fetches the current user's Google profile from the people/me endpoint with the caller's access
 * token. It throws a RestException when no id comes back and otherwise returns the profile with
 * the token attached.
 */
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class GoogleRestService : IGoogleRestService
    {
        public string BaseUrl { get; set; } = "https://www.googleapis.com";
        public async Task<GoogleProfileDTO> GetGoogleProfile(string accessToken)
        {
            try
            {
                // Only BaseUrl can be changed. The path and token query are fixed, so any other
                // BaseUrl must still serve /plus/v1/people/me.
                string endpoint = BaseUrl + "/plus/v1/people/me?access_token=" + accessToken;
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<GoogleProfileDTO>())
                {
                    _client.InitializeHttpClient();
                    var result = await _client.SendAsync(method, endpoint);
                    if ((result == null) || (String.IsNullOrEmpty(result.id)) || (String.IsNullOrWhiteSpace(result.id)))
                    {
                        throw new RestException("Não foi possível acessar o Google, tente novamente.");
                    }
                    result.Token = accessToken;

                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
