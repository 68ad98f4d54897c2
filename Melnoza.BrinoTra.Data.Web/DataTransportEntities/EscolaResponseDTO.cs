/*
 * Binds a JSON object with an EscolaDTO values list, typed errors, warnings, infos and messages
 * lists, four flags and a totalResults count. It also exposes a PropertyChanged event through
 * INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class EscolaResponseDTO : INotifyPropertyChanged
    {
        /// <summary>
        /// IList allows indexed access such as values[0], which an ICollection member does not
        /// offer.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public IList<EscolaDTO> values { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public IList<ErrorDTO> errors { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public IList<WarningDTO> warnings { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public IList<InfoDTO> infos { get; set; }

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
        /// A null or absent totalResults reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        /// <summary>
        /// The event is neither a property nor a field, so Json.NET leaves it out of reading and
        /// writing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
