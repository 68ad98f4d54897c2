/*
 * Holds default request headers and empty username and password values. The headers constructor
 * replaces the default dictionary with the caller's own instance.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public class GatewayRestService
    {
        protected string Username { get; set; } = "";
        protected string Password { get; set; } = "";

        public IDictionary<string, string> DefaultHeaders { get; } = new Dictionary<string, string>();

        public GatewayRestService()
        {
        }

        public GatewayRestService(IDictionary<string, string> headers)
        {
            DefaultHeaders = headers;
        }
    }
}
