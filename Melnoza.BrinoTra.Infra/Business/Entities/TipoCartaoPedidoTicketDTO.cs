/*
 * Card type data behind TarifaDTO.cardType: a description, an expirationDay flag and two integer
 * minute counts for tickets.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TipoCartaoPedidoTicketDTO
    {
        public int id { get; set; }
        public string cardTypeDescription { get; set; }
        public bool expirationDay { get; set; }
        public int ticketAnticipationMinutes { get; set; }
        public int ticketExpirationMinutes { get; set; }
    }
}
