/*
 * Binds a JSON object with TarifaBarcasDTO values, an untyped messages list, a totalResults count
 * and four flags. Under default settings, any other keys in the JSON are skipped.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarTarifaBarcasResponseDTO
    {
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<TarifaBarcasDTO> values { get; set; }

        /// <summary>
        /// Lacking Ignore, a null list is written as "messages": null.
        /// </summary>
        [JsonProperty(PropertyName = "messages")]
        public ICollection<object> _messages { get; set; }

        /// <summary>
        /// Ignore on an int means a null reads as 0. Writing always emits a number, because an int
        /// is never null.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }

        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
    }
}
