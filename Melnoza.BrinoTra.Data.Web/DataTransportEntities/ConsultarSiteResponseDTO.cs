/*
 * Binds a JSON object with a values list of ConsultarSiteDTO, untyped errors and messages, and
 * four flags. It has no warnings, infos or paging members, so under default settings those keys
 * are skipped on read.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarSiteResponseDTO
    {
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ConsultarSiteDTO> values { get; set; }

        /// <summary>
        /// Object entries: JSON objects here become JObject instances, and a missing key leaves the
        /// list null.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public ICollection<object> errors { get; set; }

        [JsonProperty(PropertyName = "messages")]
        public ICollection<object> _messages { get; set; }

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
