/*
 * Fetches the signed-in user's Facebook profile from the Graph API with the caller's access token
 * and returns it with that token attached.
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
    /// <summary>
    /// Does not derive from MelnozaRestServices, so no shared headers or basic-auth credentials
    /// take part in this call.
    /// </summary>
    public class FacebookRestService : IFacebookRestService
    {
        public string BaseUrl { get; set; } = "https://graph.facebook.com/me";
        public async Task<FacebookProfileDTO> GetFacebookProfile(string accessToken)
        {
            try
            {
                // The fields list decides which profile attributes come back. The token travels in
                // the query string, not in a header.
                string endpoint = BaseUrl + "?fields=name,picture,work,website,religion,location,locale,link,cover,age_range,birthday,devices,email,first_name,last_name,gender,hometown,is_verified,languages&access_token=" + accessToken;
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<FacebookProfileDTO>())
                {
                    _client.InitializeHttpClient();
                    var result = await _client.SendAsync(method, endpoint);
                    // A null profile or a missing or blank Id counts as a failed call.
                    if ((result == null) || (String.IsNullOrEmpty(result.Id)) || (String.IsNullOrWhiteSpace(result.Id)))
                    {
                        throw new RestException("Não foi possível acessar o Facebook, tente novamente.");
                    }
                    // Copies the token onto the profile so callers get it back alongside the user
                    // data.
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
