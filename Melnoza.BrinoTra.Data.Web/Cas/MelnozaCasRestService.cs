/*
 * For GET, DELETE, PUT and POST, logs in to a login server and then calls a service URL with the
 * ticket that login returned. GetCASAuthenticatedServiceURLAsync fetches the login page, cuts a
 * token out of its HTML and keeps the first session cookie. It then posts the credentials and the
 * database as a form and takes the ticket query from the redirect Location header. The verb
 * helpers send the request with that ticket appended and with the stored cookies, so login must
 * run first, and concurrent calls on one instance overwrite each other's fields. Typed variants
 * deserialize the body with Newtonsoft.Json, and failures surface as AppException or
 * InternetConnectionException.
 */
namespace Melnoza.BrinoTra.Data.Web.Cas
{
    using Melnoza.BrinoTra.Infra.Library.ExtendedException;
	using Melnoza.BrinoTra.Infra.Library.Json;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;

    public class MelnozaCasRestService
    {
        /// <summary>
        /// Message given to the RestException that wraps any failure inside
        /// GetCASAuthenticatedServiceURLAsync.
        /// </summary>
        protected static string GenericErrorMessage = "Houve um problema, tente novamente.";
        /// <summary>
        /// Credentials of the most recent call, copied in during login and passed on to both login
        /// steps.
        /// </summary>
        private string _username { get; set; }
        private string _password { get; set; }
        private string _casUrl { get; set; }
        /// <summary>
        /// casUrl followed by "/login". Both the login page GET and the credential POST target it,
        /// with the service URL as a query parameter.
        /// </summary>
        private string _casUrlLogin { get; set; }
        /// <summary>
        /// Sent as the database form field of the credential POST, converted with ToString, so 3 is
        /// sent as "3".
        /// </summary>
        private int _database { get; set; }
        /// <summary>
        /// Token cut from the login page HTML. The form post receives the same value through its lt
        /// argument.
        /// </summary>
        private string _lt { get; set; }
        /// <summary>
        /// First Set-Cookie value of the login page response, cut at the first ';'. For example,
        /// "JSESSIONID=ABC; Path=/" becomes "JSESSIONID=ABC". It is sent with the credential POST
        /// and with every service call.
        /// </summary>
        private string _jSession { get; set; }
        /// <summary>
        /// Whole first Set-Cookie value of the credential POST response, attributes included. It is
        /// appended after _jSession in the Cookie header of service calls.
        /// </summary>
        private string _setCookie { get; set; }
        /// <summary>
        /// Text from "ticket=" to the end of the Location header, appended to the service URL.
        /// </summary>
        private string _ticket { get; set; }

        #region - Contrutors

        /// <summary>
        /// Nothing is set here; every field is filled during login on each call.
        /// </summary>
        public MelnozaCasRestService()
        {
        }

        #endregion

        #region - Public Methods

        /// <summary>
        /// Logs in, GETs serviceUrl with param as its query and deserializes the body into T. The
        /// call below has no type argument, so it binds to the private string overload rather than
        /// to this method. NullValueHandling.Ignore leaves members at their defaults where the JSON
        /// has null. FloatParseHandling.Double makes untyped floating values parse as double rather
        /// than decimal.
        /// </summary>
        public async Task<T> GetServiceGetAsync<T>(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
			try
			{
                string jsonString = await GetServiceGetAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
				return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings { Converters = { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() }, NullValueHandling = NullValueHandling.Ignore, FloatParseHandling = FloatParseHandling.Double });
            }
            catch (InternetConnectionException ex)
            {
                // Rethrown as is, so the filtered catch below does not replace it with a new
                // InternetConnectionException.
                throw ex;
            }
            catch (TaskCanceledException)
            {
                // An AppException raised by the private overload is not caught anywhere here,
                // because the last catch excludes it by its filter.
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                // Every other failure except AppException, including RestException from login and
                // JSON errors from deserialising, reaches the caller as InternetConnectionException.
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Same flow as GetServiceGetAsync&lt;T&gt;, but returns the raw body text without parsing,
        /// whether or not it is JSON.
        /// </summary>
        public async Task<string> GetServiceGetAsJsonAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                return await GetServiceGetAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        #endregion

        #region - Private Methods

        /// <summary>
        /// Logs in, then sends the GET. Every exception from login arrives wrapped in
        /// RestException, so a timeout there does not take the TaskCanceledException branch. Only a
        /// cancellation from the service GET or the body read becomes AppException.
        /// </summary>
        private async Task<string> GetServiceGetAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                string authenticatedUrl = await GetCASAuthenticatedServiceURLAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
                // redirect true lets the handler follow the service's redirects automatically.
                HttpResponseMessage response = await GetAsync(authenticatedUrl, true);
                string content = await response.Content.ReadAsStringAsync();
                return await response.Content.ReadAsStringAsync();
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception)
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// DELETE counterpart of GetServiceGetAsync&lt;T&gt;. It uses the same login, turns param
        /// into the query, and applies the same deserializer settings and exception mapping.
        /// </summary>
        public async Task<T> GetServiceDeleteAsync<T>(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                string jsonString = await GetServiceDeleteAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
                return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings { Converters = { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() }, NullValueHandling = NullValueHandling.Ignore, FloatParseHandling = FloatParseHandling.Double });
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Returns the raw DELETE response body without parsing.
        /// </summary>
        public async Task<string> GetServiceDeleteAsJsonAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                return await GetServiceDeleteAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Logs in, then sends the DELETE with redirects followed. Its error mapping matches the
        /// GET path.
        /// </summary>
        private async Task<string> GetServiceDeleteAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                string authenticatedUrl = await GetCASAuthenticatedServiceURLAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
                var response = await DeleteAsync(authenticatedUrl, true);
                return await response.Content.ReadAsStringAsync();
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception)
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// PUT counterpart. jsonParameters is the request body rather than a query, and login
        /// receives no param, so the URL carries only the ticket.
        /// </summary>
        public async Task<T> GetServicePutAsync<T>(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
                string jsonResult = await GetServicePutAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, jsonParameters);
                return JsonConvert.DeserializeObject<T>(jsonResult, new JsonSerializerSettings { Converters = { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() }, NullValueHandling = NullValueHandling.Ignore, FloatParseHandling = FloatParseHandling.Double });
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Returns the raw PUT response body without parsing.
        /// </summary>
        public async Task<string> GetServicePutAsJsonAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
                return await GetServicePutAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, jsonParameters);
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        private async Task<string> GetServicePutAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
                var authenticatedUrl = await GetCASAuthenticatedServiceURLAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl);
                var response = await PutAsync(authenticatedUrl, jsonParameters, true);
                return await response.Content.ReadAsStringAsync();
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception)
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// POST counterpart. jsonParameters is sent as the body, and the URL carries only the
        /// ticket query.
        /// </summary>
        public async Task<T> GetServicePostAsync<T>(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
				string jsonResult = await GetServicePostAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, jsonParameters);
				return JsonConvert.DeserializeObject<T>(jsonResult, new JsonSerializerSettings { Converters = { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() }, NullValueHandling = NullValueHandling.Ignore, FloatParseHandling = FloatParseHandling.Double });
			}
			catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// Returns the raw POST response body without parsing.
        /// </summary>
        public async Task<string> GetServicePostAsJsonAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
                return await GetServicePostAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, jsonParameters);
            }
            catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception ex) when (!(ex is AppException))
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        private async Task<string> GetServicePostAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string jsonParameters)
        {
            try
            {
				var authenticatedUrl = await GetCASAuthenticatedServiceURLAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl);
				// redirect false stops the handler from following a 302. PostAsync repeats the
				// POST itself at the Location, so the redirected request is still a POST with the
				// same body.
				var response = await PostAsync(authenticatedUrl, jsonParameters, false);
                return await response.Content.ReadAsStringAsync();
			}
			catch (InternetConnectionException ex)
            {
                throw ex;
            }
            catch (TaskCanceledException)
            {
                throw new AppException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
            catch (Exception)
            {
                throw new InternetConnectionException("Não foi possível completar a requisição. Por favor tente novamente.");
            }
        }

        /// <summary>
        /// First login step. It GETs the login page with the service URL in its query and follows
        /// redirects. The token is the text from the last "LT-" up to the next double quote: in
        /// value="LT-5-xyz" the result is LT-5-xyz. A page without "LT-" gives LastIndexOf -1, and
        /// the IndexOf call throws. A response without Set-Cookie makes the header lookup throw on
        /// a null value. Both errors end as RestException in the caller.
        /// </summary>
        private async Task<string> GetTicketGrantingTicketLtAsync(string username, string password, string serviceUrl)
        {
            try
            {
                string serviceUrlEncoded = _casUrlLogin + "?service=" + HttpUtility.UrlEncode(serviceUrl, Encoding.UTF8);
                // Goes through GetAsync, so on a reused instance the cookies stored by the
                // previous login are sent with this page request.
                var httpResponse = await GetAsync(serviceUrlEncoded, true);
                var authPage = await httpResponse.Content.ReadAsStringAsync();
                string lt = authPage.Substring(authPage.LastIndexOf("LT-"), authPage.IndexOf("\"", authPage.LastIndexOf("LT-")) - authPage.LastIndexOf("LT-"));

                string jSession = httpResponse.Headers.FirstOrDefault(h => h.Key.Equals("Set-Cookie")).Value.FirstOrDefault().ToString();

                _lt = lt;
                // Only the name=value pair before the first ';' is kept for later Cookie headers,
                // which drops attributes such as Path.
                _jSession = jSession.Split(new char[] { ';' })[0];

                // The full Set-Cookie value follows a '*' separator. The credential POST splits on
                // '*' and uses only the token part.
                return lt + "*" + jSession;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Second login step. It posts the login form and returns the Location header of the reply,
        /// which later yields the ticket. If no Location header is present, the lookup throws.
        /// </summary>
        private async Task<string> GetTicketGrantingTicketAsync(string username, string password, string service, string lt)
        {
            try
            {
                // Form fields of the login post. database is the stored int as text.
                var parameters = new Dictionary<string, string>();
                parameters.Add("username", username);
                parameters.Add("password", password);
                parameters.Add("database", _database.ToString());
                parameters.Add("execution", "e1s1");
                // Recovers the token from the "token*cookie" string built in the first step.
                parameters.Add("lt", lt.Split(new char[] { '*' })[0]);
                parameters.Add("_eventId", "submit");
                parameters.Add("submit", "LOGIN");

                // Uses the same login URL and service encoding as the first step, so both requests
                // name the same service URL.
                string serviceUrlEncoded = _casUrlLogin + "?service=" + HttpUtility.UrlEncode(service, Encoding.UTF8);
                var response = await PostTicketGrantingTicketAsync(serviceUrlEncoded, parameters);
                var result = response.Content;

                // Kept whole, with its attributes, and appended after _jSession in the Cookie
                // header of service calls.
                _setCookie = response.Headers.FirstOrDefault(h => h.Key.Equals("Set-Cookie")).Value.FirstOrDefault().ToString();

                return response.Headers.FirstOrDefault(h => h.Key.Equals("Location")).Value.FirstOrDefault().ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the login form with auto redirect off, so a redirect reply and its Location header
        /// come back to the caller instead of being followed.
        /// </summary>
        private async Task<HttpResponseMessage> PostTicketGrantingTicketAsync(string url, IDictionary<string, string> parameters)
        {
            try
            {
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = false,
                    CookieContainer = new CookieContainer()
                };

                if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                {
                    // The session is sent twice: as a JSESSIONID cookie in the handler's container
                    // and as a raw Cookie header. For "JSESSIONID=ABC" the cookie value is "ABC".
                    // A value holding another '=' keeps only the part up to it.
                    var cookie = new Cookie("JSESSIONID", _jSession.Split('=')[1]);
                    handler.CookieContainer.Add(new Uri(url), cookie);
                }

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                    {
                        httpClient.DefaultRequestHeaders.Add("Cookie", _jSession);
                    }

                    var content = new FormUrlEncodedContent(parameters);

                    // FormUrlEncodedContent sends the dictionary as
                    // application/x-www-form-urlencoded, escaping characters such as & inside a
                    // password.
                    var response = await httpClient.PostAsync(new Uri(url), content);

                    // Because redirects are not followed, 302 and 307 are let through along with
                    // 2xx. Any other status throws, with the response body as the message.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Found && response.StatusCode != HttpStatusCode.RedirectKeepVerb)
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task<string> GetCASAuthenticatedServiceURLAsync(string casUsername, string casPassword, string casUrl, int casDatabase, string serviceUrl, string param = "")
        {
            try
            {
                _username = casUsername;
                _password = casPassword;
                _casUrl = casUrl;
                _casUrlLogin = casUrl + "/login";
                _database = casDatabase;

                // null counts as no query, and the checks below also treat a whitespace-only param
                // as no query.
                string urlParams = (param == null ? "" : param);

                // The query is part of the service URL sent to both login steps, and it is added
                // again when the final URL is built.
                string url = serviceUrl + ((!string.IsNullOrEmpty(urlParams) && !string.IsNullOrWhiteSpace(urlParams)) ? "?" + urlParams : string.Empty);

                string ltJSession = await GetTicketGrantingTicketLtAsync(_username, _password, url);

                string locationTicket = await GetTicketGrantingTicketAsync(_username, _password, url, ltJSession);

                // Takes everything from "ticket=" to the end of Location, including any later
                // parameters. If "ticket=" is missing, IndexOf gives -1 and Substring throws.
                _ticket = locationTicket.Substring(locationTicket.IndexOf("ticket="));

                string paramUrlService = (!string.IsNullOrEmpty(urlParams) && !string.IsNullOrWhiteSpace(urlParams)) ? "?" + urlParams + "&" + _ticket : "?" + _ticket;

                return serviceUrl + paramUrlService;
            }
            catch (Exception ex)
            {
                throw new RestException(GenericErrorMessage, ex);
            }
        }

        /// <summary>
        /// Builds a Cookie header from the two stored cookies joined with "; ". For example, "A=1"
        /// and "B=2; Path=/" give "A=1; B=2; Path=/", and with neither set no header is added. Each
        /// call gets a new handler whose CookieContainer starts empty. Success and 302 return the
        /// response; other statuses throw with the body as the message.
        /// </summary>
        private async Task<HttpResponseMessage> GetAsync(string url, bool redirect)
        {
            try
            {
                string cookie = string.Empty;

                if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                {
                    cookie += _jSession;
                }

                if (!string.IsNullOrEmpty(_setCookie) && !string.IsNullOrWhiteSpace(_setCookie))
                {
                    cookie += (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie)) ? "; " + _setCookie : _setCookie;
                }

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

                if (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie))
                {
                    httpRequestMessage.Headers.Add("Cookie", cookie);
                }

                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = redirect,
                    CookieContainer = new CookieContainer(),
                    UseCookies = true
                };

                using (var httpClient = new HttpClient(handler))
                {
                    var response = await httpClient.SendAsync(httpRequestMessage);

                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Found)
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same cookie header and status rule as GetAsync, using the DELETE method.
        /// </summary>
        private async Task<HttpResponseMessage> DeleteAsync(string url, bool redirect)
        {
            try
            {
                string cookie = string.Empty;

                if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                {
                    cookie += _jSession;
                }

                if (!string.IsNullOrEmpty(_setCookie) && !string.IsNullOrWhiteSpace(_setCookie))
                {
                    cookie += (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie)) ? "; " + _setCookie : _setCookie;
                }

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, new Uri(url));

                if (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie))
                {
                    httpRequestMessage.Headers.Add("Cookie", cookie);
                }

                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = redirect,
                    CookieContainer = new CookieContainer()
                };

                using (var httpClient = new HttpClient(handler))
                {
                    var response = await httpClient.SendAsync(httpRequestMessage);
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Found)
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends jsonParameters as an application/json UTF-8 body, with the combined Cookie header
        /// set on the client. 2xx, 302 and 307 return the response, and any other status throws
        /// with the body as the message.
        /// </summary>
        private async Task<HttpResponseMessage> PutAsync(string url, string jsonParameters, bool redirect)
        {
            try
            {
                string cookie = string.Empty;
                if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                {
                    cookie += _jSession;
                }

                if (!string.IsNullOrEmpty(_setCookie) && !string.IsNullOrWhiteSpace(_setCookie))
                {
                    cookie += (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie)) ? "; " + _setCookie : _setCookie;
                }

                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = redirect,
                    CookieContainer = new CookieContainer()
                };

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    httpClient.DefaultRequestHeaders.Add("Cookie", cookie);

                    StringContent content = new StringContent(jsonParameters, Encoding.UTF8, "application/json");

                    var response = await httpClient.PutAsync(new Uri(url), content);

                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Found && response.StatusCode != HttpStatusCode.RedirectKeepVerb)
                    {
                        throw new Exception(await response.Content.ReadAsStringAsync());
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same cookie header as PutAsync, sent with the POST method.
        /// </summary>
        private async Task<HttpResponseMessage> PostAsync(string url, string jsonParameters, bool redirect)
        {
            try
            {
                string cookie = string.Empty;
                if (!string.IsNullOrEmpty(_jSession) && !string.IsNullOrWhiteSpace(_jSession))
                {
                    cookie += _jSession;
                }

                if (!string.IsNullOrEmpty(_setCookie) && !string.IsNullOrWhiteSpace(_setCookie))
                {
                    cookie += (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie)) ? "; " + _setCookie : _setCookie;
                }

                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = redirect,
                    CookieContainer = new CookieContainer()
                };

                using (HttpClient httpClient = new HttpClient(handler))
                {
                    httpClient.DefaultRequestHeaders.Add("Cookie", cookie);

                    StringContent content = new StringContent(jsonParameters, Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(new Uri(url), content);

                    // When the first POST returns 302, it is sent once more to the Location URL on
                    // the same client, with a new StringContent holding the same JSON. A second
                    // 302 is not followed again.
                    if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.Found)
                    {
                        string urlRedirect = response.Headers.Location.ToString();
                        content = new StringContent(jsonParameters, Encoding.UTF8, "application/json");
                        response = await httpClient.PostAsync(new Uri(urlRedirect), content);
                    }

                    // After that single retry, 2xx, 302 and 307 return the response. Other
                    // statuses throw with the body as the message.
                    if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Found && response.StatusCode != HttpStatusCode.RedirectKeepVerb)
                    {
                        string result = await response.Content.ReadAsStringAsync();
                        throw new Exception(result);
                    }

                    return response;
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
