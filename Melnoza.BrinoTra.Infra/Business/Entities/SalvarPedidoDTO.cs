/*
 * Result of SalvarPedidoRecarga: the order id as a string, an integer entity id and a message.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class SalvarPedidoDTO
    {
        public string PedidoId { get; set; }
        public int EntidadeId { get; set; }
        public string Mensagem { get; set; }
    }
}
