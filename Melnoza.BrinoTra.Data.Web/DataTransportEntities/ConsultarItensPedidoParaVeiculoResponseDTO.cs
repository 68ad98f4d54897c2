/*
 * Binds a single JSON object built from an _id, a numeric value and tax, a status, nested vehicle,
 * travel and ticket objects, and a passengers list. The gratuities, additionals and products keys
 * are left untyped. Status comes as four arrays and four flags. Every member is marked Ignore, so
 * members that hold null are omitted when writing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarItensPedidoParaVeiculoResponseDTO
    {
        /// <summary>
        /// The JSON key is _id, not PedId; while the attribute stays, renaming the property does
        /// not change the key.
        /// </summary>
        [JsonProperty(PropertyName = "_id", NullValueHandling = NullValueHandling.Ignore)]
        public string PedId { get; set; }

        /// <summary>
        /// A double, so fractional amounts survive: "value": 12.5 reads as 12.5, and a null leaves
        /// 0.
        /// </summary>
        [JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
        public double Valor { get; set; }

        [JsonProperty(PropertyName = "tax", NullValueHandling = NullValueHandling.Ignore)]
        public double Taxa { get; set; }

        [JsonProperty(PropertyName = "status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "vehicle", NullValueHandling = NullValueHandling.Ignore)]
        public ItemPedidoVeiculoDTO Veiculo { get; set; }

        [JsonProperty(PropertyName = "travel", NullValueHandling = NullValueHandling.Ignore)]
        public ItemPedidoViagemDTO Viagem { get; set; }

        [JsonProperty(PropertyName = "ticket", NullValueHandling = NullValueHandling.Ignore)]
        public ItemPedidoTicketDTO Ticket { get; set; }

        [JsonProperty(PropertyName = "passengers", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ItemPedidoPassageiroDTO> Passageiros { get; set; }

        /// <summary>
        /// These three are plain object, so their JSON arrives as a JToken tree (JObject, JArray or
        /// a value), and the caller must inspect or convert it.
        /// </summary>
        [JsonProperty(PropertyName = "gratuities", NullValueHandling = NullValueHandling.Ignore)]
        public Object Gratuidades { get; set; }

        [JsonProperty(PropertyName = "additionals", NullValueHandling = NullValueHandling.Ignore)]
        public Object Complementos { get; set; }

        [JsonProperty(PropertyName = "products", NullValueHandling = NullValueHandling.Ignore)]
        public Object Produtos { get; set; }

        /// <summary>
        /// Arrays rather than collections: Json.NET builds an object[] sized to the JSON array, and
        /// a missing key leaves null, not an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "warnings", NullValueHandling = NullValueHandling.Ignore)]
        public object[] Warnings { get; set; }

        [JsonProperty(PropertyName = "errors", NullValueHandling = NullValueHandling.Ignore)]
        public object[] Errors { get; set; }

        [JsonProperty(PropertyName = "infos", NullValueHandling = NullValueHandling.Ignore)]
        public object[] Infos { get; set; }

        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public object[] Messages { get; set; }

        /// <summary>
        /// The flags carry an underscore and a capital letter, but only the attribute names set the
        /// keys success, warning, info and error.
        /// </summary>
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _Success { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _Warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _Info { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _Error { get; set; }
    }
}
