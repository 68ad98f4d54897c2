/*
 * Binds a JSON object with codigo, mensagem and a nested parametroGeral object of type
 * ConsumerParameterDTO.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsumerParameterResponseDTO
    {
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        /// <summary>
        /// Stays null when the key is absent or null, and is omitted on write while null.
        /// </summary>
        [JsonProperty(PropertyName = "parametroGeral", NullValueHandling = NullValueHandling.Ignore)]
        public ConsumerParameterDTO parametroGeral { get; set; }
    }
}
