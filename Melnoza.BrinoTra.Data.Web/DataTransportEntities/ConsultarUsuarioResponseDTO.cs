/*
 * Binds a JSON object that carries codigo and mensagem, the string fields id, cpf, nome, email,
 * telefone and login, and a nested EnderecoDTO under endereco. It also holds the status lists,
 * four flags and four integer paging fields.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarUsuarioResponseDTO
    {
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        /// <summary>
        /// The string fields are skipped on a JSON null and omitted on write when null, so a caller
        /// sees null both for a missing key and for a null value.
        /// </summary>
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }
        [JsonProperty(PropertyName = "cpf", NullValueHandling = NullValueHandling.Ignore)]
        public string cpf { get; set; }
        [JsonProperty(PropertyName = "nome", NullValueHandling = NullValueHandling.Ignore)]
        public string nome { get; set; }
        [JsonProperty(PropertyName = "email", NullValueHandling = NullValueHandling.Ignore)]
        public string email { get; set; }
        [JsonProperty(PropertyName = "telefone", NullValueHandling = NullValueHandling.Ignore)]
        public string telefone { get; set; }
        [JsonProperty(PropertyName = "login", NullValueHandling = NullValueHandling.Ignore)]
        public string login { get; set; }
        /// <summary>
        /// A nested object bound through EnderecoDTO's own mapping; it stays null when the key is
        /// null or absent.
        /// </summary>
        [JsonProperty(PropertyName = "endereco", NullValueHandling = NullValueHandling.Ignore)]
        public EnderecoDTO endereco { get; set; }
        /// <summary>
        /// None of the four lists is marked Ignore, so each one is written as JSON null when unset.
        /// On read, an empty JSON array gives an empty collection.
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
        /// Each flag reads false for a null or missing key, so false alone does not show whether
        /// the key was sent.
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
        /// The paging fields are ints with Ignore. A reply without them reads all four as 0, so a
        /// filled record can come with totalPages 0.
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
