/*
 * Defines four fixed item statuses, each holding a number, the service's code and a description.
 * They are kept in a list that GetEnum searches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Status of a ticket order item / refund order. CodigoIngles uses the same service codes
    /// as StatusPedidoTicketEnum; Ressarcido is EFFECTED, the status confirmRefund sets.
    /// </summary>
    public class StatusItemPedidoTicketEnum
    {
        public static readonly StatusItemPedidoTicketEnum AguardandoAtendimento = new StatusItemPedidoTicketEnum(3, "WAITING_FOR_ATTENDANCE", "Aguardando Atendimento");
        public static readonly StatusItemPedidoTicketEnum Atendido = new StatusItemPedidoTicketEnum(4, "ATTENDED", "Atendido");
        public static readonly StatusItemPedidoTicketEnum ReagendadoNovamente = new StatusItemPedidoTicketEnum(7, "RESCHEDULED_AGAIN", "Reagendado Novamente");
        /// <summary>
        /// Number 8 has no counterpart in StatusPedidoTicketEnum, whose numbers stop at 7.
        /// </summary>
        public static readonly StatusItemPedidoTicketEnum Ressarcido = new StatusItemPedidoTicketEnum(8, "EFFECTED", "Ressarcido");

        private static readonly List<StatusItemPedidoTicketEnum> _lista = new List<StatusItemPedidoTicketEnum>
        {
            AguardandoAtendimento, Atendido, ReagendadoNovamente, Ressarcido
        };

        private StatusItemPedidoTicketEnum(int codigo, string codigoIngles, string descricao)
        {
            Codigo = codigo;
            CodigoIngles = codigoIngles;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public string CodigoIngles { get; }

        public string Descricao { get; }

        public static StatusItemPedidoTicketEnum GetEnum(string status)
        {
            // Upper-cases the input before an exact ordinal comparison, so "attended" finds
            // Atendido. A null status stays null through ?., and Equals(null) is false for every
            // entry, so the result is null; any unknown text also yields null.
            return _lista.FirstOrDefault(s => s.CodigoIngles.Equals(status?.ToUpper()));
        }
    }
}
