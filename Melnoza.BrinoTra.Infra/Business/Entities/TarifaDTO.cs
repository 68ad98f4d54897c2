/*
 * Pairs a double rate with the TipoCartaoPedidoTicketDTO card type it goes with.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TarifaDTO
    {
        public double rate { get; set; }
        public TipoCartaoPedidoTicketDTO cardType { get; set; }
    }
}
