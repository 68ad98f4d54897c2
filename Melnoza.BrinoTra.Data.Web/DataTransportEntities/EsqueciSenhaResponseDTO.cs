/*
 * Binds a JSON object with a codigo number and mensagem text but no data payload, alongside the
 * status lists, four flags and integer paging fields.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class EsqueciSenhaResponseDTO
    {
        /// <summary>
        /// codigo is an int with Ignore, so "codigo": null reads as 0, and on write it is always
        /// included.
        /// </summary>
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        /// <summary>
        /// The four lists are not marked Ignore, so when the object is serialized each null list
        /// appears as a JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        [JsonProperty(PropertyName = "messages")]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        /// <summary>
        /// The flags read false for null or missing keys, so false alone does not show whether the
        /// key was sent.
        /// </summary>
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }
        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }
        /// <summary>
        /// The paging ints default to 0. For example, a reply that carries only codigo and mensagem
        /// leaves totalResults, pageSize, pageIndex and totalPages all at 0.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }
        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageSize { get; set; }
        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageIndex { get; set; }
        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalPages { get; set; }
    }
}
