/*
 * Binds a paged JSON list of MarcaVeiculoDTO values. The status lists are untyped object
 * collections, and the paging fields and four flags sit beside them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarMarcaVeiculoResponseDTO
    {
        /// <summary>
        /// A null or missing values key leaves this null, so an empty page does not always show up
        /// as an empty collection.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<MarcaVeiculoDTO> values { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }

        /// <summary>
        /// These errors are object entries rather than ErrorDTO, so a JSON object entry arrives as
        /// a JObject to be read by key.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public ICollection<Object> errors { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }

        [JsonProperty(PropertyName = "messages")]
        public ICollection<object> _messages { get; set; }

        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        /// <summary>
        /// The paging fields are typed as object, and Json.NET stores a JSON integer as a boxed
        /// long. Reading a pageSize of 10 as an int therefore needs Convert.ToInt32, not a cast.
        /// </summary>
        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageSize { get; set; }

        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public object _pageIndex { get; set; }

        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public object _totalPages { get; set; }

        /// <summary>
        /// Ignore keeps a JSON null from failing the bool conversion, and the flag then stays
        /// false.
        /// </summary>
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
