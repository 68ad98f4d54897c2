/*
 * Binds a paged JSON list of PedidoTicketBarcasDTO values, the same item type
 * ConsultarPedidoTicketBarcasResponseDTO uses, along with status lists, four flags and integer
 * paging fields.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarPedidosTicketResponseDTO
    {
        /// <summary>
        /// Ignore means a null values key is skipped on read and left out on write.
        /// </summary>
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<PedidoTicketBarcasDTO> values { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public ICollection<Object> infos { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public ICollection<Object> warnings { get; set; }

        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }

        /// <summary>
        /// Marked Ignore, so a null message list is not written out.
        /// </summary>
        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ErrorMessageDTO> _messages { get; set; }

        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }

        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }

        /// <summary>
        /// All four paging fields are int here, so null or absent values read as 0. For example, a
        /// reply without totalPages reports 0 pages even when values holds items.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        [JsonProperty(PropertyName = "pageSize", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageSize { get; set; }

        [JsonProperty(PropertyName = "pageIndex", NullValueHandling = NullValueHandling.Ignore)]
        public int _pageIndex { get; set; }

        [JsonProperty(PropertyName = "totalPages", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalPages { get; set; }
    }
}
