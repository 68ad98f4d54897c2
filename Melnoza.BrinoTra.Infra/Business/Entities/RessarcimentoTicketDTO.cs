/*
 * Links an order id and a ticket id with a status and a mensagem, all plain strings without
 * validation.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class RessarcimentoTicketDTO
    {
        public string orderId { get; set; }
        public string ticketId { get; set; }
        public string status { get; set; }
        public string mensagem { get; set; }
    }
}
