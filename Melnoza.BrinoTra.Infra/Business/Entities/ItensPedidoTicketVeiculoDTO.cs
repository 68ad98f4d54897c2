/*
 * Vehicle ticket order with amount, fee, status, vehicle, trip, ticket and passengers.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItensPedidoTicketVeiculoDTO
    {
        public string PedId { get; set; }
        public double Valor { get; set; }
        public double Taxa { get; set; }
        public string Status { get; set; }
        public ItemPedidoVeiculoDTO Veiculo { get; set; }
        public ItemPedidoViagemDTO Viagem { get; set; }
        public ItemPedidoTicketDTO Ticket { get; set; }
        public ICollection<ItemPedidoPassageiroDTO> Passageiros { get; set; }
        /// <summary>
        /// These three are typed as object, so they accept any value, and callers must check the
        /// runtime type before use.
        /// </summary>
        public object Gratuidades { get; set; }
        public object Complementos { get; set; }
        public object Produtos { get; set; }
    }
}
