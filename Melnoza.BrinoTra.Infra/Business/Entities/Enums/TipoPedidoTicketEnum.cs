namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Ticket order type; Descricao is the type query value of the ticket service.
    /// </summary>
    public class TipoPedidoTicketEnum
    {
        public static readonly TipoPedidoTicketEnum TICKET = new TipoPedidoTicketEnum("TICKET");

        private TipoPedidoTicketEnum(string descricao)
        {
            Descricao = descricao;
        }

        public string Descricao { get; }
    }
}
