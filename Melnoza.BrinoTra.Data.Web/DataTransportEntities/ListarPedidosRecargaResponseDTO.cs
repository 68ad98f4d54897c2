/*
 * Binds a JSON object with Codigo, Mensagem and a pedidos list of PedidoDTO, plus untyped warnings
 * and infos, typed errors and messages, and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ListarPedidosRecargaResponseDTO
    {
        /// <summary>
        /// The PascalCase properties take their lowercase keys codigo, mensagem and pedidos from
        /// the attributes.
        /// </summary>
        [JsonProperty(PropertyName = "codigo", NullValueHandling = NullValueHandling.Ignore)]
        public int Codigo { get; set; }
        [JsonProperty(PropertyName = "mensagem", NullValueHandling = NullValueHandling.Ignore)]
        public string Mensagem { get; set; }
        /// <summary>
        /// A null or missing pedidos key leaves Pedidos null rather than empty, so check it before
        /// enumerating.
        /// </summary>
        [JsonProperty(PropertyName = "pedidos", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<PedidoDTO> Pedidos { get; set; }
        /// <summary>
        /// warnings and infos accept any JSON shape, while errors and messages bind to typed DTOs.
        /// </summary>
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<object> warnings { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<object> infos { get; set; }
        [JsonProperty(PropertyName = "messages")]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        /// <summary>
        /// The flags carry Ignore, so they read false when null and are always written.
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
