/*
 * Order item holding its id and a card serial number.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItemPedidoDTO
    {
        public string idItem { get; set; }
        public string NumeroSerieCartao { get; set; }
    }
}
