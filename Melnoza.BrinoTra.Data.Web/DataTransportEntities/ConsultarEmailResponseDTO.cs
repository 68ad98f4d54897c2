/*
 * Binds one page of a JSON list result. values holds EmailAdmDTO items, totalResults and the page
 * fields describe paging, and untyped lists and four flags carry status.
 */
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarEmailResponseDTO
    {
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<EmailAdmDTO> values { get; set; }

        /// <summary>
        /// These are object collections, so each entry arrives as whatever Json.NET builds for it,
        /// such as a JObject for a JSON object.
        /// </summary>
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public ICollection<object> errors { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }

        [JsonProperty(PropertyName = "messages")]
        public ICollection<object> _messages { get; set; }
        
        /// <summary>
        /// This is an int with Ignore: a missing or null totalResults reads as 0, so 0 alone does
        /// not tell an empty result from an absent count.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        /// <summary>
        /// Typed as object, so "pageSize": 20 arrives as a boxed long. A direct (int) cast then
        /// throws InvalidCastException, while Convert.ToInt32 handles it.
        /// </summary>
        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageSize { get; set; }

        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageIndex { get; set; }

        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public object _totalPages { get; set; }

        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
            
    }
}
