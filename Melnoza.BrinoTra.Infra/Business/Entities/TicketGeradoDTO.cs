/*
 * Entity type of ITicketRepository: holds the ticket id, orderItemId, frame, issue and expiration
 * dates, a base64 image and a PedidoId.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TicketGeradoDTO
    {
        public string id { get; set; }
        public string orderItemId { get; set; }
        public string frame { get; set; }
        public DateTime issueDate { get; set; }
        public DateTime expirationDate { get; set; }
        public string imageBase64 { get; set; }

        public string PedidoId { get; set; }
    }
}
