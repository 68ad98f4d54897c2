/*
 * Base class for the REST services, sharing request headers and two fixed Portuguese user-facing
 * error messages. Both constructors call Init to set basic-auth credentials.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class MelnozaRestServices
    {
        public string BaseUrl { get; set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        protected string BasicAuthUsername { get; set; }
        protected string BasicAuthPassword { get; set; }

        protected static string NotFoundMessage = "Não Encontrado.";
        protected static string GenericErrorMessage = "Houve um problema, tente novamente.";

        public MelnozaRestServices()
        {
            Init();
        }

        public MelnozaRestServices(IDictionary<string, string> headers)
        {
            Init();
            // Runs after Init and replaces the default empty dictionary with the caller's. Later
            // changes to that dictionary are seen wherever Headers is read.
            Headers = headers;
        }

        private void Init()
        {
            BasicAuthUsername = "homologacao";
            BasicAuthPassword = "<basic-auth-password>";
        }
    }
}
