/*
 * Binds a JSON object holding a values list of PedidoTicketBarcasDTO, typed errors and messages,
 * untyped warnings and infos, and four flags, with no paging fields.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarPedidoTicketBarcasResponseDTO
    {
        /// <summary>
        /// The PascalCase Values property still reads the lowercase values key, because the
        /// attribute names that key.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<PedidoTicketBarcasDTO> Values { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        /// <summary>
        /// These lists are typed, unlike warnings and infos: each JSON entry is bound to an
        /// ErrorDTO or ErrorMessageDTO through that type's own mapping.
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
