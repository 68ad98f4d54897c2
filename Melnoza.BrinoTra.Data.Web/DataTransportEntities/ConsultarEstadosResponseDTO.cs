/*
 * Binds a JSON object carrying an estados list of EstadoDTO, the errors, messages, warnings and
 * infos lists and four boolean flags for Json.NET.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarEstadosResponseDTO
    {
        /// <summary>
        /// Unattributed, so Json.NET pairs it with the estados key by name and ignores case when
        /// reading.
        /// </summary>
        public ICollection<EstadoDTO> estados { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        /// <summary>
        /// With Ignore, serializing an instance whose _messages is null leaves the messages key out
        /// entirely rather than writing null.
        /// </summary>
        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<Object> warnings { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<Object> infos { get; set; }
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }
        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }
    }
}
