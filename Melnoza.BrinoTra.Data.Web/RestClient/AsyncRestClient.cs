/*
 * Sends HTTP requests and turns each JSON response body into TEntity. One of the Initialize
 * methods must run first: each disposes any earlier HttpClient and builds a new one with a JSON
 * Accept header, a timeout and optional default headers. A SendAsync call checks connectivity,
 * builds an HttpRequestMessage through CreateRequest, sends it on the shared client and parses the
 * body with fixed serializer settings. The shorter overloads and the body-shaping overload all end
 * in the five-parameter one. Every failure inside SendAsync reaches the caller as AppException or
 * InternetConnectionException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using Melnoza.BrinoTra.Infra.Library.Internet;
using Melnoza.BrinoTra.Infra.Library.Json;
using Melnoza.BrinoTra.Infra.Library.Utils.WebService;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.RestClient
{
    public class AsyncRestClient<TEntity> : DisposableObject, IAsyncRestClient<TEntity>
        where TEntity : class
    {
        /// <summary>
        /// Shared by every request. It is null until an Initialize method runs and again after
        /// disposal; SendAsync then fails with InternetConnectionException.
        /// </summary>
        protected HttpClient _httpClient { get; set; }

        public AsyncRestClient()
        {
        }
        /// <summary>
        /// Builds a fresh client with only the JSON Accept header and a 60-second timeout. Any
        /// client built earlier is disposed first, so its default headers are lost.
        /// </summary>
        public void InitializeHttpClient()
        {
            _httpClient?.Dispose();
            HttpClientHandler h = new HttpClientHandler();

            _httpClient = new HttpClient(h);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = new TimeSpan(0, 0, 60);
        }

        /// <summary>
        /// Works like the parameterless form, then adds defaultHeaders as default headers. A key
        /// that is already present, such as Accept, makes SetRequestHeaders throw RestException.
        /// </summary>
        public void InitializeHttpClient(IDictionary<string, string> defaultHeaders)
        {
            _httpClient?.Dispose();
            HttpClientHandler h = new HttpClientHandler();

            _httpClient = new HttpClient(h);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = new TimeSpan(0, 0, 60);
            SetRequestHeaders(defaultHeaders);
        }

        /// <summary>
        /// Puts the token in an Auth-Token default header, so every later request carries it until
        /// the client is rebuilt.
        /// </summary>
        public void InitializeHttpClientwithToken(string token)
        {
            _httpClient?.Dispose();
            HttpClientHandler h = new HttpClientHandler();

            _httpClient = new HttpClient(h);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = new TimeSpan(0, 0, 60);
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Auth-Token", token);
            SetRequestHeaders(parameters);
        }

        /// <summary>
        /// Sets HTTP Basic authentication from a user and password, and uses a 180-second timeout
        /// instead of 60.
        /// </summary>
        public void InitializeHttpClientwithAuthBasic(string usuario, string senha)
        {
            _httpClient?.Dispose();
            HttpClientHandler h = new HttpClientHandler();

            _httpClient = new HttpClient(h);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = new TimeSpan(0, 0, 180);

            // Joins the pair as usuario:senha, turns it into bytes with ToByteArray and
            // Base64-encodes it. The header then reads Basic followed by that text.
            string authorization = Convert.ToBase64String((usuario + ":" + senha).ToByteArray());

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Authorization", "Basic " + authorization);
            SetRequestHeaders(parameters);
        }

        /// <summary>
        /// Takes a whole Authorization value such as Bearer abc and splits it at spaces into a
        /// scheme and a parameter.
        /// </summary>
        public void InitializeHttpClientBasicAuth(string authorisation)
        {
            _httpClient?.Dispose();
            HttpClientHandler h = new HttpClientHandler();

            _httpClient = new HttpClient(h);
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.Timeout = new TimeSpan(0, 0, 60);

            // With Bearer abc, the scheme is Bearer and the parameter is abc. A value with no
            // space throws IndexOutOfRangeException at index 1, and with A B C the trailing C is
            // dropped.
            string[] parameters = authorisation.Split(' ');
            string scheme = parameters[0];
            string parameter = parameters[1];

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, parameter);
        }

        /// <summary>
        /// Builds, without sending, the message for one call: URI, method, optional JSON body and
        /// per-call headers.
        /// </summary>
        protected HttpRequestMessage CreateRequest(HttpMethod method,
                                                    string uri,
                                                    object content,
                                                    IDictionary<string, string> requestHeaders)
        {
            // new Uri throws UriFormatException for a malformed uri, which SendAsync reports as
            // InternetConnectionException.
            var request = new HttpRequestMessage
            {
                RequestUri = new Uri(uri),
                Method = method,
            };

            // With no content, the request has no body. Any non-null content is serialized, so a
            // string passed here goes out as a quoted JSON string, not raw text.
            if (content != null)
            {
                string jsonContent = JsonConvert.SerializeObject(content);
                request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            }

            // These headers go into this request only, so they do not carry over to later calls.
            if (requestHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in requestHeaders)
                    request.Headers.Add(header.Key, header.Value);
            }

            return request;
        }

        /// <summary>
        /// Adds each pair to the client's default headers; a null or empty dictionary changes
        /// nothing.
        /// </summary>
        protected void SetRequestHeaders(IDictionary<string, string> headers)
        {
            if (headers != null && headers.Count > 0)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    // Refuses keys the client already has, such as the Accept header set by every
                    // Initialize method, by throwing RestException instead of adding a second
                    // value.
                    if (_httpClient.DefaultRequestHeaders.Contains(header.Key))
                        throw new RestException("Duplicated Request Header");
                    _httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// Sends with no body and no per-call headers.
        /// </summary>
        public async Task<TEntity> SendAsync(HttpMethod httpMethod,
                                                string uri)
        {
            // Five arguments with no optional parameter left over bind this call to the
            // five-parameter overload, not the body-shaping one.
            return await SendAsync(httpMethod, uri, null, null, false);
        }
        /// <summary>
        /// Adds per-call headers but no body, and ends in the same five-parameter overload with
        /// allowNoContent false.
        /// </summary>
        public async Task<TEntity> SendAsync(HttpMethod httpMethod,
                                                string uri,
                                                IDictionary<string, string> requestHeaders)
        {
            return await SendAsync(httpMethod, uri, null, requestHeaders, false);
        }
        /// <summary>
        /// asList sends the body as a one-item JSON array, sendObjectAsJson as a JSON string holding
        /// the serialized object, isJsonBase64 as the Base64 of that JSON; by default it is plain JSON.
        /// </summary>
        public async Task<TEntity> SendAsync(HttpMethod httpMethod,
                                                string uri,
                                                object body = null,
                                                IDictionary<string, string> headers = null,
                                                bool asList = false,
                                                bool sendObjectAsJson = false,
                                                bool isJsonBase64 = false)
        {
            // Example: with body {"a":1} and both asList and isJsonBase64 true, the body becomes a
            // one-item array, then the text [{"a":1}], then that text's Base64. CreateRequest
            // serializes the Base64 string once more, so the wire body is a quoted string.
            if (body != null && asList)
                body = new[] { body };
            // isJsonBase64 forces serialization even when sendObjectAsJson is false, because
            // Base64 works on the JSON text.
            if (body != null && (sendObjectAsJson || isJsonBase64))
                body = JsonConvert.SerializeObject(body);
            // The cast holds because the step above has already turned body into a string whenever
            // isJsonBase64 is true.
            if (body != null && isJsonBase64)
                body = Convert.ToBase64String(((string)body).ToByteArray());
            // allowNoContent is false on this path, so the response is always parsed.
            return await SendAsync(httpMethod, uri, body, headers, false);
        }
        /// <summary>
        /// Every other overload ends here. With allowNoContent true, the body is read but not
        /// parsed, and the result is null.
        /// </summary>
        public async Task<TEntity> SendAsync(HttpMethod httpMethod,
                                                string uri,
                                                object content,
                                                IDictionary<string, string> requestHeaders,
                                                bool allowNoContent = false)
        {
            try
            {
                // Runs before the request is built and before _httpClient is used, so a missing
                // connection fails at once.
                await CheckConnectivity();
                HttpRequestMessage request = CreateRequest(httpMethod, uri, content, requestHeaders);
                // The status code is not inspected. An error response whose body parses as TEntity
                // comes back as a normal result; otherwise the result is null or an AppException.
                var response = await _httpClient.SendAsync(request);
                try
                {
                    // A new settings object is built for each response, with the converters
                    // registered before parsing.
                    JsonSerializerSettings settings = new JsonSerializerSettings();

                    settings.Converters.Add(new JsonIntConverter());
                    settings.Converters.Add(new JsonDecimalConverter());
                    settings.Converters.Add(new JsonDoubleConverter());
                    settings.Converters.Add(new JsonFloatConverter());

                    // A null JSON value leaves the matching property at its default.
                    settings.NullValueHandling = NullValueHandling.Ignore;
                    // Numbers read into untyped members, such as the object collections in the
                    // DTOs, come out as double rather than decimal.
                    settings.FloatParseHandling = FloatParseHandling.Double;
                    // JSON keys with no matching property are skipped instead of failing the
                    // parse.
                    settings.MissingMemberHandling = MissingMemberHandling.Ignore;
                    string responseString = await response.Content.ReadAsStringAsync();
                    TEntity entityResult;
                    if (!allowNoContent)
                    {
                        if (responseString.TryParseJsonToType(settings, out entityResult))
                        {
                            return entityResult;
                        }
                        // When TryParseJsonToType reports failure, the caller gets null rather
                        // than an exception.
                        return null;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading or parsing the body becomes this AppException, and
                    // the outer handlers rethrow it without wrapping it again.
                    throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
                }
            }
            catch (InternetConnectionException ex)
            {
                // Lets the no-connection error from CheckConnectivity reach the caller as is.
                throw ex;
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports an elapsed Timeout as TaskCanceledException, so a slow server
                // ends here with the retry message.
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (AppException)
            {
                // Keeps AppException, including the one from the parsing block, from falling into
                // the general catch below and becoming a connection error.
                throw;
            }
            catch (Exception)
            {
                // Everything else is reported as a connection problem: a malformed URI from
                // CreateRequest, a null _httpClient or a transport failure.
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Asks InternetConnectivityHelper and throws InternetConnectionException with a
        /// no-connection message when it reports false.
        /// </summary>
        private async Task CheckConnectivity()
        {
            if (!await InternetConnectivityHelper.IsConnected())
            {
                throw new InternetConnectionException("Sem conexão com a internet. Verifique a sua conexão e tente novamente.");
            }
        }

        protected override void DisposePrivateMembers()
        {
            // The client is disposed and the reference dropped here.
            _httpClient?.Dispose();
            // With the field cleared, a later SendAsync fails through the general catch instead of
            // using a disposed client. Any Initialize method would build a new client.
            _httpClient = null;
            // The base class releases its own members after this one.
            base.DisposePrivateMembers();
        }
    }
}
