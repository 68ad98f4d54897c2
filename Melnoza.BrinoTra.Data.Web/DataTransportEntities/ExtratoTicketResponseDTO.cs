/*
 * Binds one page of ItemExtratoTicketDTO entries under values, together with the status lists,
 * four flags and integer paging counters.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ExtratoTicketResponseDTO
    {
        /// <summary>
        /// A null or absent values key leaves this null, while an empty JSON array yields an empty
        /// collection instead.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ItemExtratoTicketDTO> values { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        /// <summary>
        /// messages lacks Ignore, so it is written as null when unset, whereas values is omitted.
        /// </summary>
        [JsonProperty(PropertyName = "messages")]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }
        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }
        /// <summary>
        /// The paging counters are ints, so any that the JSON omits read as 0. For example,
        /// totalResults 25 and pageSize 10 arrive as sent, and totalPages holds only what the JSON
        /// states, because nothing here computes it.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }
        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageSize { get; set; }
        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageIndex { get; set; }
        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalPages { get; set; }
    }
}
