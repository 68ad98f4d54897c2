/*
 * Binds a JSON object that can carry a single praca object and a pracas list, both of PracaDTO,
 * beside codigo, mensagem, the status lists and four flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ListarPracaResponseDTO
    {
        /// <summary>
        /// A null codigo reads as 0, and a missing mensagem stays null.
        /// </summary>
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        /// <summary>
        /// praca and pracas bind independently, and each stays null when its key is missing, so a
        /// caller must check both.
        /// </summary>
        [JsonProperty(PropertyName = "praca", NullValueHandling = NullValueHandling.Ignore)]
        public PracaDTO praca { get; set; }
        [JsonProperty(PropertyName = "pracas", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<PracaDTO> pracas { get; set; }
        /// <summary>
        /// None of these four lists is marked Ignore, so a null list is written as JSON null. On
        /// read, an empty array gives an empty collection.
        /// </summary>
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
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
