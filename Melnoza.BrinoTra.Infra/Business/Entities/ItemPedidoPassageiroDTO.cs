/*
 * Passenger entry of an order that holds only its amount.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItemPedidoPassageiroDTO
    {
        public double Valor { get; set; }
    }
}
