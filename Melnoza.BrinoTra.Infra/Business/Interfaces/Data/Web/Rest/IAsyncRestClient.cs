/*
 * Generic HTTP client contract that returns responses as TEntity. Five Initialize methods set it
 * up plain, with default headers, with a token, with a user and password pair, or with an
 * authorization string. Four SendAsync overloads take a method and a URI, plus optional body,
 * headers and format flags.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IAsyncRestClient<TEntity> : IDisposable where TEntity : class
    {
        void InitializeHttpClient();

        void InitializeHttpClient(IDictionary<string, string> defaultHeaders);

        void InitializeHttpClientwithToken(string token);

        void InitializeHttpClientwithAuthBasic(string usuario, string senha);

        void InitializeHttpClientBasicAuth(string authorisation);

        Task<TEntity> SendAsync(HttpMethod httpMethod, string uri);

        Task<TEntity> SendAsync(HttpMethod httpMethod, string uri, IDictionary<string, string> requestHeaders);

        Task<TEntity> SendAsync(HttpMethod httpMethod, string uri, object content, IDictionary<string, string> requestHeaders, bool allowNoContent = false);

        /// <summary>
        /// All the extra parameters are optional, so SendAsync(method, uri) still binds to the
        /// two-parameter overload, because C# prefers a candidate that needs no default values
        /// filled in.
        /// </summary>
        Task<TEntity> SendAsync(HttpMethod httpMethod, string uri, object body = null, IDictionary<string, string> headers = null, bool asList = false, bool sendObjectAsJson = false, bool isJsonBase64 = false);
    }
}
