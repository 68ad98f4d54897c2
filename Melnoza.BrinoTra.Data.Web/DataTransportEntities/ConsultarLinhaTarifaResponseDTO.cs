/*
 * Binds one page of LinhaTarifaDTO values together with typed errors and messages, untyped
 * warnings and infos, four flags and the paging fields.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarLinhaTarifaResponseDTO
    {
        /// <summary>
        /// Ignore leaves values null when the key is null or absent, so callers must check before
        /// iterating.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<LinhaTarifaDTO> values { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }
        /// <summary>
        /// No NullValueHandling here, so on write a null list is emitted as "messages": null,
        /// unlike the members marked Ignore.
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
        /// A null or absent totalResults is skipped and reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }
        /// <summary>
        /// The three paging fields are object. A JSON integer such as "pageIndex": 1 arrives boxed
        /// as a long, and "totalPages": null stays null.
        /// </summary>
        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageSize { get; set; }
        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageIndex { get; set; }
        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public object _totalPages { get; set; }
    }
}
