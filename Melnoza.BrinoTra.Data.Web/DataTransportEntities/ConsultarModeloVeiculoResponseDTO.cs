/*
 * Binds a paged JSON list of ModeloVeiculoDTO values with object-typed status lists, a
 * totalResults count, untyped page fields and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarModeloVeiculoResponseDTO
    {
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ModeloVeiculoDTO> values { get; set; }

        /// <summary>
        /// Each of these four lists accepts any JSON element shape, and objects inside become
        /// JObject instances rather than typed DTOs.
        /// </summary>
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public ICollection<object> errors { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }

        /// <summary>
        /// Without Ignore, writing an instance whose _messages is null produces "messages": null in
        /// the output.
        /// </summary>
        [JsonProperty(PropertyName = "messages")]
        public ICollection<object> _messages { get; set; }

        /// <summary>
        /// Reads as 0 when the key is null or missing.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageSize { get; set; }

        /// <summary>
        /// Stays null if absent. A number that is present arrives boxed as a long, so "pageIndex":
        /// 2 gives (long)2.
        /// </summary>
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

        /// <summary>
        /// The error key maps here, and a missing key leaves false.
        /// </summary>
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }

    }
}
