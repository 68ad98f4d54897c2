/*
 * Result of creating a ticket order: the order id and a message.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class NovoPedidoTicketDTO
    {
        public string PedidoID { get; set; }
        public string Mensagem { get; set; }
    }
}
