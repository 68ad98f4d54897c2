/*
 * Binds a JSON object with message, responseCode, an integer orderId and a values list of
 * TicketGeradoDTO.
 */
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class GerarTicketsPedidoResponseDTO
    {
        #region Properties

        [JsonProperty(PropertyName = "message", NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        [JsonProperty(PropertyName = "responseCode", NullValueHandling = NullValueHandling.Ignore)]
        public int responseCode { get; set; }

        /// <summary>
        /// orderId is an int, so a null or missing orderId reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "orderId", NullValueHandling = NullValueHandling.Ignore)]
        public int orderId { get; set; }
        
        /// <summary>
        /// A null or absent values key leaves this null, and a null list is left out when writing.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<TicketGeradoDTO> values { get; set; }
        
        #endregion
    }
}
