using System.Linq;

namespace Melnoza.BrinoTra.Infra.Library.Web
{
    public static class WebTools
    {
        /// <summary>
        /// Joins the non-empty "key=value" parts into "?a&amp;b"; no part gives an empty string.
        /// </summary>
        public static string BuildQueryString(params string[] parts)
        {
            var filled = parts.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            return filled.Length == 0 ? string.Empty : "?" + string.Join("&", filled);
        }
    }
}
