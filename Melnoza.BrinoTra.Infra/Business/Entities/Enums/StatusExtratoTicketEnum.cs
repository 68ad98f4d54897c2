/*
 * Defines six fixed statement statuses as static instances of a class with a private constructor.
 * Each instance holds a number, the service's upper-case code and a Portuguese label, and
 * instances can be compared by reference.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Ticket event status in the ticket statement. Descricao is the service's status
    /// (ItemExtratoTicketDTO.status); Alias is shown.
    /// </summary>
    public class StatusExtratoTicketEnum
    {
        public static readonly StatusExtratoTicketEnum Todos = new StatusExtratoTicketEnum(0, "ALL", "Todos");
        public static readonly StatusExtratoTicketEnum SOLD = new StatusExtratoTicketEnum(1, "SOLD", "Comprado");
        public static readonly StatusExtratoTicketEnum USED = new StatusExtratoTicketEnum(2, "USED", "Utilizado");
        public static readonly StatusExtratoTicketEnum EXPIRED = new StatusExtratoTicketEnum(3, "EXPIRED", "Vencido");
        public static readonly StatusExtratoTicketEnum REPAYED = new StatusExtratoTicketEnum(4, "REPAYED", "Ressarcido");
        public static readonly StatusExtratoTicketEnum CANCELED = new StatusExtratoTicketEnum(5, "CANCELED", "Cancelado");

        /// <summary>
        /// Private, so the six fields above are the only values that can exist.
        /// </summary>
        private StatusExtratoTicketEnum(int codigo, string descricao, string alias)
        {
            Codigo = codigo;
            Descricao = descricao;
            Alias = alias;
        }

        public int Codigo { get; }

        public string Descricao { get; }

        public string Alias { get; }

        /// <summary>
        /// Returning Alias means formatting and list displays show the Portuguese label, for
        /// example Utilizado for USED; matching a service status has to use Descricao instead.
        /// </summary>
        public override string ToString()
        {
            return Alias;
        }
    }
}
