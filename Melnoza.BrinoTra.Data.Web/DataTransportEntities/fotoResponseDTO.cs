/*
 * Binds a JSON object holding only codigo and mensagem to Codigo and Mensagem, and a null codigo
 * reads as 0.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class fotoResponseDTO
    {
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int Codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string Mensagem { get; set; }
    }
}
