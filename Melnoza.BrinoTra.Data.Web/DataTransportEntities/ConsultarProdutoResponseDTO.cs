/*
 * Binds one JSON record made of description, productValue and calculoPercentual, the
 * underscore-prefixed keys _id, _version, _deleted, _created and _updated, the status lists and
 * four flags.
 */
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarProdutoResponseDTO
    {
        [JsonProperty(PropertyName = "description", NullValueHandling = NullValueHandling.Ignore)]
        public string description { get; set; }

        /// <summary>
        /// An int, so it holds whole numbers only, and a null or missing productValue reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "productValue", NullValueHandling = NullValueHandling.Ignore)]
        public int productValue { get; set; }

        [JsonProperty(PropertyName = "calculoPercentual", NullValueHandling = NullValueHandling.Ignore)]
        public bool calculoPercentual { get; set; }

        /// <summary>
        /// The underscore lives in the attribute: the JSON key is _id while the C# name is id. The
        /// next four members follow the same pattern.
        /// </summary>
        [JsonProperty(PropertyName = "_id", NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        /// <summary>
        /// A null _version reads as 0 and a null _deleted as false, so these defaults also stand
        /// for absent data.
        /// </summary>
        [JsonProperty(PropertyName = "_version", NullValueHandling = NullValueHandling.Ignore)]
        public int version { get; set; }

        [JsonProperty(PropertyName = "_deleted", NullValueHandling = NullValueHandling.Ignore)]
        public bool deleted { get; set; }

        [JsonProperty(PropertyName = "_created", NullValueHandling = NullValueHandling.Ignore)]
        public string created { get; set; }

        [JsonProperty(PropertyName = "_updated", NullValueHandling = NullValueHandling.Ignore)]
        public string updated { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }

        /// <summary>
        /// errors and messages bind to typed DTOs, while warnings and infos accept any JSON shape.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }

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

    }
}
