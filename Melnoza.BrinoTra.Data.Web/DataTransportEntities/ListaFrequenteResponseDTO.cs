/*
 * Binds a JSON object with success, codigo, a userFrequence list of ListaFrequenteDTO, typed
 * messages and errors, and a frequente flag. userFrequence and frequente are public fields, which
 * Json.NET binds like properties.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ListaFrequenteResponseDTO
    {
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        /// <summary>
        /// The initializer equals the default, so the field stays null when the key is absent or
        /// null and is omitted on write.
        /// </summary>
        [JsonProperty(PropertyName = "userFrequence", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ListaFrequenteDTO> userFrequence = null;
        [JsonProperty(PropertyName = "messages")]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        /// <summary>
        /// Starts false and stays false unless the JSON sends true.
        /// </summary>
        [JsonProperty(PropertyName = "frequente", NullValueHandling = NullValueHandling.Ignore)]
        public bool frequente = false;
}
}
