/*
 * Binds a JSON object with id, nome, bairro, complemento, cep, numero, estado, cidade, nomeMae,
 * telefone, logradouro, serie, grau and birthDate, followed by the status lists and four flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class DadosUsuarioRecEstudResponse
    {
        /// <summary>
        /// id is an int with Ignore, so a null id reads as 0, and 0 cannot be told apart from no id
        /// at all.
        /// </summary>
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public int id { get; set; }
        [JsonProperty(PropertyName = "nome", NullValueHandling = NullValueHandling.Ignore)]
        public string nome { get; set; }
        [JsonProperty(PropertyName = "bairro", NullValueHandling = NullValueHandling.Ignore)]
        public string bairro { get; set; }
        [JsonProperty(PropertyName = "complemento", NullValueHandling = NullValueHandling.Ignore)]
        public string complemento { get; set; }
        /// <summary>
        /// A string, so text such as "01234" keeps its leading zero, which an int would drop.
        /// </summary>
        [JsonProperty(PropertyName = "cep", NullValueHandling = NullValueHandling.Ignore)]
        public string cep { get; set; }
        /// <summary>
        /// numero, estado and cidade are ints, so each reads as 0 when null or missing, and a
        /// caller cannot tell 0 from absent.
        /// </summary>
        [JsonProperty(PropertyName = "numero", NullValueHandling = NullValueHandling.Ignore)]
        public int numero { get; set; }
        [JsonProperty(PropertyName = "estado", NullValueHandling = NullValueHandling.Ignore)]
        public int estado { get; set; }
        [JsonProperty(PropertyName = "cidade", NullValueHandling = NullValueHandling.Ignore)]
        public int cidade { get; set; }
        [JsonProperty(PropertyName = "nomeMae", NullValueHandling = NullValueHandling.Ignore)]
        public string nomeMae { get; set; }
        [JsonProperty(PropertyName = "telefone", NullValueHandling = NullValueHandling.Ignore)]
        public string telefone { get; set; }
        [JsonProperty(PropertyName = "logradouro", NullValueHandling = NullValueHandling.Ignore)]
        public string logradouro { get; set; }
        [JsonProperty(PropertyName = "serie", NullValueHandling = NullValueHandling.Ignore)]
        public string serie { get; set; }
        [JsonProperty(PropertyName = "grau", NullValueHandling = NullValueHandling.Ignore)]
        public string grau { get; set; }
        [JsonProperty(PropertyName = "birthDate", NullValueHandling = NullValueHandling.Ignore)]
        public string birthDate { get; set; }
        /// <summary>
        /// infos and warnings accept any JSON shape, while errors and messages bind to ErrorDTO and
        /// ErrorMessageDTO. None of them is marked Ignore, so null lists are written as null.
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
        /// The flags read as false on a null or missing key. They are always written, since a bool
        /// is never null.
        /// </summary>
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
