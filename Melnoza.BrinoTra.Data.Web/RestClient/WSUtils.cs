/*
 * Holds a BaseUrl with a preset default and a header dictionary. The second constructor stores the
 * caller's dictionary itself, so later changes to it show through.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.RestClient
{
    public class WSUtils
    {
        public string BaseUrl { get; set; } = "http://api.example/";
        public IDictionary<string, string> DefaultHeaders { get; } = new Dictionary<string, string>();
        public WSUtils()
        {

        }
        public WSUtils(IDictionary<string, string> headers)
        {
            this.DefaultHeaders = headers;
        }
    }
}
