/*
 * Maps a flat JSON object with the codigo, mensagem, valor and hasValor keys onto typed
 * properties, so Json.NET can fill them on read or emit them on write.
 */
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly.
    /// </summary>
    class ConsultaValorServicoReponseDTO
    {
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int Codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }

        [JsonProperty(PropertyName = "valor", NullValueHandling = NullValueHandling.Ignore)]
        public double valor { get; set; }

        [JsonProperty(PropertyName = "hasValor", NullValueHandling = NullValueHandling.Ignore)]
        public bool hasValor { get; set; }

    }
}
