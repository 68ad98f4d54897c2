/*
 * Binds a JSON object that combines codigo and mensagem with a taxas list of TaxaDTO, the typed
 * and untyped status lists and four flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarTaxasResponseDTO
    {
        /// <summary>
        /// The attribute keys match the property names. A null codigo reads as 0, so 0 is also what
        /// a missing code looks like.
        /// </summary>
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        /// <summary>
        /// The Taxas property reads the taxas key, and a null or absent key leaves the collection
        /// null.
        /// </summary>
        [JsonProperty(PropertyName = "taxas", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<TaxaDTO> Taxas { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }
        /// <summary>
        /// No Ignore, so a null list is written as null rather than omitted.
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
    }
}
