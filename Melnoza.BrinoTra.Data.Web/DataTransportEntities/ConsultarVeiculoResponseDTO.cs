/*
 * Binds one JSON object with an _id, value, tax and status, a nested vehicle and ticket, a
 * passengers list, typed gratuities and additionals, and untyped travel and products. It also
 * holds status collections and four flags named without underscores. Every member is marked
 * Ignore, so members that hold null are omitted when writing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarVeiculoResponseDTO
    {
        #region Properties

        [JsonProperty(PropertyName = "_id", NullValueHandling = NullValueHandling.Ignore)]
        public string PedId { get; set; }

        [JsonProperty(PropertyName = "value", NullValueHandling = NullValueHandling.Ignore)]
        public double Valor { get; set; }

        /// <summary>
        /// tax is a 64-bit integer here, unlike the double tax in
        /// ConsultarItensPedidoParaVeiculoResponseDTO, so only whole amounts fit.
        /// </summary>
        [JsonProperty(PropertyName = "tax", NullValueHandling = NullValueHandling.Ignore)]
        public Int64 Taxa { get; set; }

        [JsonProperty(PropertyName = "status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "vehicle", NullValueHandling = NullValueHandling.Ignore)]
        public VeiculoDTO Veiculo { get; set; }

        /// <summary>
        /// travel is untyped, so its JSON arrives as a JToken tree that the caller must read by
        /// key.
        /// </summary>
        [JsonProperty(PropertyName = "travel", NullValueHandling = NullValueHandling.Ignore)]
        public Object Viagem { get; set; }

        [JsonProperty(PropertyName = "ticket", NullValueHandling = NullValueHandling.Ignore)]
        public VeiculoTicketDTO Ticket { get; set; }

        [JsonProperty(PropertyName = "passengers", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<PassageiroDTO> Passageiros { get; set; }

        /// <summary>
        /// These collections are typed: each gratuities entry binds as GratuidadeDTO and each
        /// additionals entry as ComplementoDTO. A missing key leaves null, not an empty collection.
        /// </summary>
        [JsonProperty(PropertyName = "gratuities", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<GratuidadeDTO> Gratuidades { get; set; }

        [JsonProperty(PropertyName = "additionals", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ComplementoDTO> Complementos { get; set; }

        [JsonProperty(PropertyName = "products", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Object> Produtos { get; set; }

        /// <summary>
        /// The status collections hold untyped entries, so a JSON object inside one becomes a
        /// JObject.
        /// </summary>
        [JsonProperty(PropertyName = "warnings", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Object> Warnings { get; set; }

        [JsonProperty(PropertyName = "errors", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Object> Errors { get; set; }

        [JsonProperty(PropertyName = "infos", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Object> Infos { get; set; }

        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Object> Messages { get; set; }

        /// <summary>
        /// Success, Warning, Info and Error map to the keys success, warning, info and error, and a
        /// null flag reads as false.
        /// </summary>
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool Warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool Info { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool Error { get; set; }
        #endregion
    }
}
