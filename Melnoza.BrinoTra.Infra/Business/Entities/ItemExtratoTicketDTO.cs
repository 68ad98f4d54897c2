/*
 * Ticket statement entry with status, amount, sale, repayment and status-update times, card type
 * and a vehicle flag.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItemExtratoTicketDTO
    {
        public string ticketId { get; set; }
        public string status { get; set; }
        public double value { get; set; }
        public DateTime saleDate { get; set; }
        public DateTime repaymentDate { get; set; }
        public DateTime atualizacaoStatus { get; set; }
        public bool isVehicle { get; set; }
        public TipoCartaoPedidoTicketDTO cardType { get; set; }
        /// <summary>
        /// Two separate flags rather than one kind value, so both can be true or both false at
        /// once.
        /// </summary>
        public bool IsBarcas { get; set; }
        public bool IsOnibus { get; set; }
    }
}
