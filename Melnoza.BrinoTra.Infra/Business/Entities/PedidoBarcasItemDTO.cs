/*
 * Order item with ticket id, status, amount, dates, card type and line.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PedidoBarcasItemDTO
    {
        public long id { get; set; }
        public string ticketId { get; set; }
        public string status { get; set; }
        public string itemTicketStatusEnum { get; set; }
        public double value { get; set; }
        public DateTime? ticketExpirationDate { get; set; }
        public DateTime createDate { get; set; }
        public TipoCartaoPedidoTicketDTO cardType { get; set; }
        public LinhaDTO line { get; set; }

        /// <summary>
        /// Shallow copy: cardType and line stay shared with the source, so changing their members
        /// affects both objects.
        /// </summary>
        public PedidoBarcasItemDTO Clone()
        {
            return (PedidoBarcasItemDTO)MemberwiseClone();
        }
    }
}
