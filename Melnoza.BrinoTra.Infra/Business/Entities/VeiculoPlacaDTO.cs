/*
 * Gathers PedId, Valor, Taxa and Status with a VeiculoDTO, a ticket, a trip object and three
 * collections for one vehicle record.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class VeiculoPlacaDTO
    {
        public string PedId { get; set; }
        public double Valor { get; set; }
        /// <summary>
        /// Taxa is a long while Valor is a double, so Taxa cannot hold a fractional amount.
        /// </summary>
        public long Taxa { get; set; }
        public string Status { get; set; }
        public VeiculoDTO Veiculo { get; set; }
        /// <summary>
        /// Typed as object, so its shape is whatever value gets assigned, with no compile-time
        /// members.
        /// </summary>
        public object Viagem { get; set; }
        /// <summary>
        /// VeiculoTicketDTO has no members, so this property carries no fields.
        /// </summary>
        public VeiculoTicketDTO Ticket { get; set; }
        public ICollection<PassageiroDTO> Passageiros { get; set; }
        public ICollection<GratuidadeDTO> Gratuidades { get; set; }
        public ICollection<ComplementoDTO> Complementos { get; set; }
    }
}
