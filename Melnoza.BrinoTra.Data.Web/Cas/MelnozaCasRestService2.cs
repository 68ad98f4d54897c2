/*
 * Logs in to a CAS server through its HTML login form and then calls a REST service with the
 * service ticket it gets back, for GET, PUT and POST. Each public string method stores the
 * credentials in fields. It fetches the login page to read the LT- token and session cookie, then
 * posts the form without following redirects so it can read the Location header. It cuts the
 * ticket= part out of that header and calls the service URL with the ticket appended. The generic
 * overloads deserialize that string with Json.NET. The HttpClient and cookies live in instance
 * fields shared by every call, so overlapping calls on one instance mix their state, and later
 * calls send the cookies of earlier logins.
 */
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;

namespace Melnoza.BrinoTra.Data.Web.Cas
{
    public class MelnozaCasRestService2
    {
        /// <summary>
        /// Current client. GetHttpClient replaces it when the redirect mode changes, and the
        /// object-body PostAsync replaces it before each send.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Redirect mode that _httpClient was built with; GetHttpClient compares each request's
        /// mode against it.
        /// </summary>
        private bool _httpClientAutoRedirect;

        private String _username { get; set; }
        private String _password { get; set; }
        private String _casUrl { get; set; }
        private String _casUrlLogin { get; set; }
        private Int32 _database { get; set; }
        /// <summary>
        /// Set to the LT- token cut from the login page by GetTicketGrantingTicketLtAsync.
        /// </summary>
        private String _lt { get; set; }
        /// <summary>
        /// Only the name=value pair before the first ';' of the login page's first Set-Cookie
        /// value, e.g. a=b from a=b; Path=/.
        /// </summary>
        private String _jSession { get; set; }
        /// <summary>
        /// First Set-Cookie value of the login form response, kept whole with any attributes, and
        /// sent after _jSession in later Cookie headers.
        /// </summary>
        private String _setCookie { get; set; }

        public MelnozaCasRestService2() { }

        /// <summary>
        /// Builds the client when none exists or when autoRedirect differs from the current one,
        /// and otherwise returns that same client. cookieJar is used only when a client is built.
        /// </summary>
        private System.Net.Http.HttpClient GetHttpClient(bool autoRedirect, CookieContainer cookieJar = null)
        {
            // One service call does a GET on the login page with redirects on, the login POST with
            // redirects off, then the service call with redirects on. That rebuilds the client at
            // least twice per call.
            if (_httpClient == null || _httpClientAutoRedirect != autoRedirect)
            {
                if (_httpClient != null)
                {
                    _httpClient.Dispose();
                }
                // A new container is made when none is passed, so cookies held by a disposed
                // client's handler are not carried over.
                HttpClientHandler handler = new HttpClientHandler
                {
                    AllowAutoRedirect = autoRedirect,
                    CookieContainer = cookieJar?? new CookieContainer()
                };

                _httpClient = new HttpClient(handler);
                _httpClientAutoRedirect = autoRedirect;

                return _httpClient;
            }

            return _httpClient;
        }

        /// <summary>
        /// Deserializes the string result; with NullValueHandling.Ignore, JSON nulls leave members
        /// at their defaults. A RestException from the string overload or a Json.NET parse
        /// exception is rethrown as the same exception object.
        /// </summary>
        public async System.Threading.Tasks.Task<T> GetServiceGetAsync<T>(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, String param = "")
        {
            try
            {
                String result = await GetServiceGetAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, param);
                return JsonConvert.DeserializeObject<T>(result, new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                    FloatParseHandling = FloatParseHandling.Double
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<String> GetServiceGetAsync(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, String param = "")
        {
            try
            {
                this._username = casUsername;
                this._password = casPassword;
                this._casUrl = casUrl;
                // The login endpoint is casUrl plus /login, so a casUrl ending in '/' gives a
                // double slash.
                this._casUrlLogin = casUrl + "/login";
                this._database = casDatabase;

                String urlParams = param ?? "";
                // Both checks reduce to IsNullOrWhiteSpace. A param of a=1 gives serviceUrl?a=1,
                // and a blank or null param adds nothing.
                String url = serviceUrl + (!String.IsNullOrEmpty(urlParams) && !String.IsNullOrWhiteSpace(urlParams) ? "?" + urlParams : String.Empty);

                // The ticket is requested for url including its query, and the service call below
                // adds ticket= to that same query. The service URL given to CAS therefore matches
                // the one later called, apart from the ticket.
                String result = await GetTicketGrantingTicketLtAsync(_username, _password, url);
                String response = await GetTicketGrantingTicketAsync(_username, _password, url, result);

                // Keeps everything from ticket= to the end of the Location value; for
                // .../svc?a=1&ticket=ST-9 that is ticket=ST-9. If ticket= is absent, IndexOf gives
                // -1, Substring throws, and the catch wraps the error in RestException.
                String st = response.Substring(response.IndexOf("ticket="));

                // Joins the ticket with & after existing params, or starts the query with it.
                String data = (!String.IsNullOrEmpty(urlParams) && !String.IsNullOrWhiteSpace(urlParams) ? "?" + urlParams + "&" + st : "?" + st);

                String baseServiceUrl = serviceUrl + data;

                // Redirects are followed here, and the body is read whatever the status. GetAsync
                // only throws for non-success codes other than 302.
                String responseService = await (await GetAsync(baseServiceUrl, true)).Content.ReadAsStringAsync();
                
                return responseService;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, HTTP errors included, surfaces as RestException
                // with GenericErrorMessage and the original as inner exception.
                throw new RestException(GenericErrorMessage, ex);
            }
        }

        public async System.Threading.Tasks.Task<T> GetServicePutAsync<T>(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, Object parameters)
        {
            try
            {
                String result = await GetServicePutAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, parameters);
                return JsonConvert.DeserializeObject<T>(result, new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                    FloatParseHandling = FloatParseHandling.Double
                });              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<String> GetServicePutAsync(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, Object parameters)
        {
            try
            {
                this._username = casUsername;
                this._password = casPassword;
                this._casUrl = casUrl;
                this._casUrlLogin = casUrl + "/login";
                this._database = casDatabase;

                // This path takes no query string, so the ticket is always the only query
                // parameter and CAS receives serviceUrl itself as the service.
                String result = await GetTicketGrantingTicketLtAsync(_username, _password, serviceUrl);
                String response = await GetTicketGrantingTicketAsync(_username, _password, serviceUrl, result);

                String st = response.Substring(response.IndexOf("ticket="));

                String data = "?" + st;

                String baseServiceUrl = serviceUrl + data;

                // parameters goes out as a JSON body, with the login cookies in the Cookie header.
                HttpResponseMessage httpResponse = await PutAsync(baseServiceUrl, parameters, true);

                String responseService = await httpResponse.Content.ReadAsStringAsync();

                return responseService;
            }
            catch (Exception ex)
            {
                throw new RestException(GenericErrorMessage, ex);
            }
        }

        public async System.Threading.Tasks.Task<T> GetServicePostAsync<T>(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, Object parameters)
        {
            try
            {
                String result = await GetServicePostAsync(casUsername, casPassword, casUrl, casDatabase, serviceUrl, parameters);
                return JsonConvert.DeserializeObject<T>(result, new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new JsonIntConverter(), new JsonDecimalConverter(), new JsonDoubleConverter(), new JsonFloatConverter() },
                    NullValueHandling = NullValueHandling.Ignore,
                    FloatParseHandling = FloatParseHandling.Double
                });                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }         

        public async System.Threading.Tasks.Task<String> GetServicePostAsync(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String serviceUrl, Object parameters)
        {
            try
            {
                this._username = casUsername;
                this._password = casPassword;
                this._casUrl = casUrl;
                this._casUrlLogin = casUrl + "/login";
                this._database = casDatabase;

                String result = await GetTicketGrantingTicketLtAsync(_username, _password, serviceUrl);
                String response = await GetTicketGrantingTicketAsync(_username, _password, serviceUrl, result);

                String st = response.Substring(response.IndexOf("ticket="));

                String data = "?" + st;

                String baseServiceUrl = serviceUrl + data;

                // parameters is typed Object, so this binds to the JSON PostAsync overload rather
                // than the form overload used for login.
                HttpResponseMessage httpResponse = await PostAsync(baseServiceUrl, parameters, true);

                String responseService = await httpResponse.Content.ReadAsStringAsync();

                return responseService;
            }
            catch (Exception ex)
            {
                throw new RestException(GenericErrorMessage, ex);
            }
        }

        /// <summary>
        /// Returns the LT token, a '*', then the first Set-Cookie value.
        /// GetTicketGrantingTicketAsync splits on '*' to recover the token.
        /// </summary>
        private async System.Threading.Tasks.Task<String> GetTicketGrantingTicketLtAsync(String username, String password, String serviceUrl)
        {
            try
            {
                // The service URL is UTF-8 URL-encoded so its own ? and & stay inside the single
                // service parameter.
                String url = _casUrlLogin + "?service=" + HttpUtility.UrlEncode(serviceUrl, System.Text.Encoding.UTF8);

                // On an instance's first call, _jSession and _setCookie are empty and no Cookie
                // header goes out. On later calls, the previous login's cookies are sent.
                HttpResponseMessage httpResponse = await GetAsync(url, true);

                String responseTemp = await httpResponse.Content.ReadAsStringAsync();

                // Takes the first Set-Cookie value. With no such header, FirstOrDefault yields a
                // pair whose Value is null, and the ToList call throws.
                String responseSession = httpResponse.Headers.Where(h => h.Key.Equals("Set-Cookie")).FirstOrDefault().Value.ToList().FirstOrDefault();

                // Cuts from the last LT- in the page up to the next double quote, e.g.
                // value="LT-5-ab" gives LT-5-ab. If LT- is absent the start index is -1 and
                // Substring throws.
                String responseExecution = responseTemp.Substring(responseTemp.LastIndexOf("LT-"), (responseTemp.IndexOf("\"", responseTemp.LastIndexOf("LT-")) - responseTemp.LastIndexOf("LT-")));

                this._lt = responseExecution;
                this._jSession = responseSession.Split(';')[0];
                return responseExecution + "*" + responseSession;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Posts the CAS login form with fixed execution, _eventId and submit values and the
        /// database number from the field. Only the part of lt before '*' is sent.
        /// </summary>
        private async System.Threading.Tasks.Task<String> GetTicketGrantingTicketAsync(String username, String password, String service, String lt)
        {
            try
            {
                Dictionary<string, object> parametersDic = new Dictionary<string, object>();
                parametersDic.Add("username", username);
                parametersDic.Add("password", password);
                parametersDic.Add("database", this._database);
                parametersDic.Add("execution", "e1s1");
                parametersDic.Add("lt", lt.Split('*')[0]);
                parametersDic.Add("_eventId", "submit");
                parametersDic.Add("submit", "LOGIN");

                // The argument is a Dictionary, so the form-encoded PostAsync overload is chosen.
                // Redirects are off, so the 302 answer and its Location header come back here
                // instead of being followed.
                HttpResponseMessage httpResponse = await PostAsync(_casUrlLogin + "?service=" + HttpUtility.UrlEncode(service, System.Text.Encoding.UTF8), parametersDic, false);

                Object responseBody = httpResponse.Content;

                // Overwrites _setCookie on each login; a missing Set-Cookie header throws here, as
                // in the LT step.
                this._setCookie = httpResponse.Headers.Where(h => h.Key.Equals("Set-Cookie")).FirstOrDefault().Value.ToList().FirstOrDefault();

                // The caller searches this Location value for ticket=; a missing Location header
                // throws.
                return httpResponse.Headers.Where(h => h.Key.Equals("Location")).FirstOrDefault().Value.FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a Cookie header only when one is non-blank. It joins _jSession and _setCookie with
        /// '; ', e.g. a=1 and b=2; Path=/ give a=1; b=2; Path=/.
        /// </summary>
        private async System.Threading.Tasks.Task<HttpResponseMessage> GetAsync(String url, bool redirect)
        {
            try
            {
                String cookies = String.Empty;
                if (!String.IsNullOrEmpty(this._jSession) && !String.IsNullOrWhiteSpace(this._jSession))
                {
                    cookies += this._jSession;                    
                }

                if (!String.IsNullOrEmpty(this._setCookie) && !String.IsNullOrWhiteSpace(this._setCookie))
                {
                    cookies +=  (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies)? "; " + this._setCookie : this._setCookie);
                }

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
                if (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies))
                {
                    message.Headers.Add("Cookie", cookies);
                }

                HttpResponseMessage httpResponse = await GetHttpClient(redirect).SendAsync(message);


                // A 302 is let through so an unfollowed redirect is still returned. Any other
                // non-2xx status throws with the body text as message.
                if (!httpResponse.IsSuccessStatusCode && httpResponse.StatusCode != HttpStatusCode.Redirect)
                {
                    throw new Exception(await httpResponse.Content.ReadAsStringAsync());
                }
                return httpResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts form fields. The JSESSIONID value, the text after the first '=' in the stored
        /// pair, goes into a cookie container handed to GetHttpClient. That container is used only
        /// if GetHttpClient builds a new client.
        /// </summary>
        private async System.Threading.Tasks.Task<HttpResponseMessage> PostAsync(String url, IDictionary<String, Object> parameters,bool redirect)
        {
            try
            {
                CookieContainer container = new CookieContainer();
                if (!String.IsNullOrEmpty(this._jSession) && !String.IsNullOrWhiteSpace(this._jSession))
                {
                    // Split('=')[1] keeps only the text between the first and second '=' of the
                    // stored pair.
                    Cookie cookie = new Cookie("JSESSIONID", this._jSession.Split('=')[1]);
                    container.Add(new Uri(url), cookie);
                }

                String uriString = ConvertDictionaryToString(parameters);

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, new Uri(url));
                message.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                message.Headers.TryAddWithoutValidation("Pragma", "no-cache");
                message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                message.Headers.TryAddWithoutValidation("Accept", "*/*");

                if (!String.IsNullOrEmpty(this._jSession) && !String.IsNullOrWhiteSpace(this._jSession))
                {
                    message.Headers.Add("Cookie", this._jSession);
                }

                // The form text a=1&b=2 is sent as the body with type
                // application/x-www-form-urlencoded.
                message.Content = new StringContent(uriString, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");

                HttpResponseMessage httpResponse = await GetHttpClient(redirect,container).SendAsync(message);
                // Besides 2xx, only 302 and 307 are returned to the caller; other statuses throw
                // with the body text as message.
                if (!httpResponse.IsSuccessStatusCode && httpResponse.StatusCode != HttpStatusCode.Redirect && httpResponse.StatusCode != HttpStatusCode.RedirectKeepVerb)
                {
                    throw new Exception(await httpResponse.Content.ReadAsStringAsync());
                }
                return httpResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same Cookie header as GetAsync and sends parameters as a JSON body with PUT.
        /// </summary>
        private async System.Threading.Tasks.Task<HttpResponseMessage> PutAsync(String url, Object parameters, bool redirect)
        {
            try
            {
                String cookies = String.Empty;
                if (!String.IsNullOrEmpty(this._jSession) && !String.IsNullOrWhiteSpace(this._jSession))
                {
                    cookies += this._jSession;
                }

                if (!String.IsNullOrEmpty(this._setCookie) && !String.IsNullOrWhiteSpace(this._setCookie))
                {
                    cookies += (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies) ? "; " + this._setCookie : this._setCookie);
                }

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, new Uri(url));
                message.Headers.TryAddWithoutValidation("Content-Type", "application/json");
                message.Headers.TryAddWithoutValidation("Pragma", "no-cache");
                message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                message.Headers.TryAddWithoutValidation("Accept", "application/json");

                if (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies))
                {
                    message.Headers.Add("Cookie", cookies);
                }

                // Json.NET writes a null parameters as the text null.
                Object json = JsonConvert.SerializeObject(parameters);
                message.Content = new StringContent(json.ToString(), System.Text.Encoding.UTF8, "application/json");

                HttpResponseMessage httpResponse = await GetHttpClient(redirect).SendAsync(message);
                if (!httpResponse.IsSuccessStatusCode && httpResponse.StatusCode != HttpStatusCode.Redirect && httpResponse.StatusCode != HttpStatusCode.RedirectKeepVerb)
                {
                    throw new Exception(await httpResponse.Content.ReadAsStringAsync());
                }
                return httpResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Same request building as PutAsync, but with POST.
        /// </summary>
        private async System.Threading.Tasks.Task<HttpResponseMessage> PostAsync(String url, Object parameters, bool redirect)
        {
            try
            {
                String cookies = String.Empty;
                if (!String.IsNullOrEmpty(this._jSession) && !String.IsNullOrWhiteSpace(this._jSession))
                {
                    cookies += this._jSession;
                }

                if (!String.IsNullOrEmpty(this._setCookie) && !String.IsNullOrWhiteSpace(this._setCookie))
                {
                    cookies += (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies) ? "; " + this._setCookie : this._setCookie);
                }

                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, new Uri(url));
                message.Headers.TryAddWithoutValidation("Content-Type", "application/json");
                message.Headers.TryAddWithoutValidation("Pragma", "no-cache");
                message.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                message.Headers.TryAddWithoutValidation("Accept", "application/json");

                if (!String.IsNullOrEmpty(cookies) && !String.IsNullOrWhiteSpace(cookies))
                {
                    message.Headers.Add("Cookie", cookies);
                }

                Object json = JsonConvert.SerializeObject(parameters);
                message.Content = new StringContent(json.ToString(), System.Text.Encoding.UTF8, "application/json");

                // Replaces _httpClient with a fresh client that follows redirects and has an empty
                // cookie container. GetHttpClient(redirect) returns it unchanged when redirect is
                // true and rebuilds it when false.
                HttpClientHandler handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true,
                    CookieContainer = new CookieContainer()
                };

                _httpClient = new HttpClient(handler);
                _httpClientAutoRedirect = true;

                HttpResponseMessage httpResponse = await GetHttpClient(redirect).SendAsync(message);
                if (!httpResponse.IsSuccessStatusCode && httpResponse.StatusCode != HttpStatusCode.Redirect && httpResponse.StatusCode != HttpStatusCode.RedirectKeepVerb)
                {
                    throw new Exception(await httpResponse.Content.ReadAsStringAsync());
                }
                return httpResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Joins pairs as key=value with '&amp;' in dictionary order, e.g.
        /// username=u&amp;database=3. Values are written with ToString() and UTF-8 URL-encoded, and a
        /// null value throws NullReferenceException.
        /// </summary>
        private String ConvertDictionaryToString(IDictionary<String, Object> parameters)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<String, Object> kv in parameters)
            {
                if (builder.Length != 0)
                {
                    builder.Append("&");
                }
                builder.Append(kv.Key);
                builder.Append("=");
                builder.Append(HttpUtility.UrlEncode(kv.Value.ToString(), System.Text.Encoding.UTF8));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Message of every RestException the public string methods raise; static, so all instances
        /// share one value.
        /// </summary>
        protected static String GenericErrorMessage = "Houve um problema, tente novamente.";
    }
}
