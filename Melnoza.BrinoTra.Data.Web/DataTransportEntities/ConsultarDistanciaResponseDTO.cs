/*
 * Binds a JSON object whose payload is the single resposta string. Beside it are typed status
 * lists of ErrorDTO, WarningDTO, InfoDTO and MessageDTO and four boolean flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarDistanciaResponseDTO : INotifyPropertyChanged
    {
        /// <summary>
        /// Matched by name without an attribute, so a missing or null resposta stays null.
        /// </summary>
        public String resposta { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public IList<ErrorDTO> errors { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public IList<WarningDTO> warnings { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public IList<InfoDTO> infos { get; set; }

        /// <summary>
        /// Because of Ignore, a null messages list is skipped when written, so the key is left out
        /// of the output.
        /// </summary>
        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public IList<MessageDTO> _messages { get; set; }

        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }

        /// <summary>
        /// Declaring the event satisfies INotifyPropertyChanged. An event is neither a property nor
        /// a field, so it takes no part in the JSON mapping.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
