/*
 * Vehicle entry of an order that holds only an amount.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItemPedidoVeiculoDTO
    {
        public double Value { get; set; }
    }
}
