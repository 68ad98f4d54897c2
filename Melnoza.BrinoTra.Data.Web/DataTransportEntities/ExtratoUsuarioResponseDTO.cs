/*
 * Binds a JSON object with codigo, mensagem and an eventos list of ExtratoUsuarioDTO. It has no
 * status lists or flags, so under default settings such keys are skipped on read.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ExtratoUsuarioResponseDTO
    {
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string mensagem { get; set; }
        [JsonProperty(PropertyName = "eventos", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ExtratoUsuarioDTO> eventos { get; set; }
    }
}
