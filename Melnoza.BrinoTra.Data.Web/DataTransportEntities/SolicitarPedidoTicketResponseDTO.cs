/*
 * Holds responseCode, message and an id string, with no other members.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SolicitarPedidoTicketResponseDTO
    {
        public int responseCode { get; set; }
        public string message { get; set; }
        public string id { get; set; }
    }

}
