/*
 * Binds a JSON object with _id, message, responseCode, frame and two dates.
 */
using System;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class GerarTicketResponseDTO
    {
        #region Properties

        [JsonProperty(PropertyName = "_id", NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        [JsonProperty(PropertyName = "message", NullValueHandling = NullValueHandling.Ignore)]
        public string message { get; set; }

        /// <summary>
        /// The property is named statusCode, but the JSON key is responseCode, so search by the key
        /// when tracing where the value comes from.
        /// </summary>
        [JsonProperty(PropertyName = "responseCode", NullValueHandling = NullValueHandling.Ignore)]
        public int statusCode { get; set; }

        [JsonProperty(PropertyName = "frame", NullValueHandling = NullValueHandling.Ignore)]
        public string frame { get; set; }

        /// <summary>
        /// A DateTime with Ignore: a null or missing date leaves DateTime.MinValue, and Json.NET
        /// parses a date string into the value.
        /// </summary>
        [JsonProperty(PropertyName = "issueDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime issueDate { get; set; }

        [JsonProperty(PropertyName = "expirationDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime expirationDate { get; set; }

        #endregion

     
    }
}
