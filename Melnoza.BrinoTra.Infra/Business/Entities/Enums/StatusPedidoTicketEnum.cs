/*
 * Defines eight fixed order statuses, each holding a number, the service's code and a Portuguese
 * description, as static instances of a class with a private constructor. ToString returns
 * Descricao, so lists of these show the Portuguese text. Unlike StatusItemPedidoTicketEnum, it
 * keeps no list and no GetEnum, so a service code maps back only by comparing it with
 * CodigoIngles.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Status of a ticket order. CodigoIngles is the ticket service's status (upper case,
    /// e.g. WAITING_FOR_ATTENDANCE, which the domain sets after payment); Descricao is shown.
    /// </summary>
    public class StatusPedidoTicketEnum
    {
        public static readonly StatusPedidoTicketEnum Todos = new StatusPedidoTicketEnum(0, "ALL", "Todos");
        public static readonly StatusPedidoTicketEnum Aberto = new StatusPedidoTicketEnum(1, "OPEN", "Aberto");
        public static readonly StatusPedidoTicketEnum AguardandoPagamento = new StatusPedidoTicketEnum(2, "WAITING_FOR_PAYMENT", "Aguardando Pagamento");
        public static readonly StatusPedidoTicketEnum AguardandoAtendimento = new StatusPedidoTicketEnum(3, "WAITING_FOR_ATTENDANCE", "Aguardando Atendimento");
        public static readonly StatusPedidoTicketEnum Atendido = new StatusPedidoTicketEnum(4, "ATTENDED", "Atendido");
        public static readonly StatusPedidoTicketEnum Cancelado = new StatusPedidoTicketEnum(5, "CANCELED", "Cancelado");
        public static readonly StatusPedidoTicketEnum Reagendado = new StatusPedidoTicketEnum(6, "RESCHEDULED", "Reagendado");
        public static readonly StatusPedidoTicketEnum ReagendadoNovamente = new StatusPedidoTicketEnum(7, "RESCHEDULED_AGAIN", "Reagendado Novamente");

        private StatusPedidoTicketEnum(int codigo, string codigoIngles, string descricao)
        {
            Codigo = codigo;
            CodigoIngles = codigoIngles;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public string CodigoIngles { get; }

        public string Descricao { get; }

        /// <summary>
        /// Returns Descricao, for example Aguardando Pagamento for WAITING_FOR_PAYMENT, so
        /// displayed text must never be matched against CodigoIngles.
        /// </summary>
        public override string ToString()
        {
            return Descricao;
        }
    }
}
