namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Initial status of a card order (statusPedido in pedido/cartao/novo). The two request
    /// builders send Codigo or CodigoMelnoza in the same field, so both carry the same number.
    /// </summary>
    public class StatusPedidoEnum
    {
        public static readonly StatusPedidoEnum AguardarPagamento = new StatusPedidoEnum(1);
        public static readonly StatusPedidoEnum AguardarAtendimento = new StatusPedidoEnum(2);
        public static readonly StatusPedidoEnum AguardarAprovacao = new StatusPedidoEnum(5);

        private StatusPedidoEnum(int codigo)
        {
            Codigo = codigo;
            CodigoMelnoza = codigo;
        }

        public int Codigo { get; }

        public int CodigoMelnoza { get; }
    }
}
