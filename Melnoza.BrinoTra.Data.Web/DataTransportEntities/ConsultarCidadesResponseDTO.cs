/*
 * Binds a JSON object carrying a cidades list of CidadeDTO, the shared status lists and the
 * success, error, warning and info flags. A key absent from the JSON leaves its member null or
 * false.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarCidadesResponseDTO
    {
        /// <summary>
        /// No attribute here, so the key is paired with the property name, and on read the match
        /// ignores case.
        /// </summary>
        public ICollection<CidadeDTO> cidades { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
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
