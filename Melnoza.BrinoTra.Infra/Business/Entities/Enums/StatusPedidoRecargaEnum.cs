namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Status of a recharge/card order. The domain filters PedidoDTO.Status by Alias and the
    /// converters and view models compare it with Descricao, so both hold the status text the
    /// server sends. Excluido109 is the server's status 109, shown like Excluido.
    /// </summary>
    public class StatusPedidoRecargaEnum
    {
        public static readonly StatusPedidoRecargaEnum Todos = new StatusPedidoRecargaEnum(0, "Todos");
        public static readonly StatusPedidoRecargaEnum AguardandoPagamento = new StatusPedidoRecargaEnum(1, "Aguardando Pagamento");
        public static readonly StatusPedidoRecargaEnum AguardandoAtendimento = new StatusPedidoRecargaEnum(2, "Aguardando Atendimento");
        public static readonly StatusPedidoRecargaEnum Atendido = new StatusPedidoRecargaEnum(3, "Atendido");
        public static readonly StatusPedidoRecargaEnum Efetivado = new StatusPedidoRecargaEnum(4, "Efetivado");
        public static readonly StatusPedidoRecargaEnum Excluido = new StatusPedidoRecargaEnum(9, "Excluído");
        public static readonly StatusPedidoRecargaEnum Excluido109 = new StatusPedidoRecargaEnum(109, "Excluído");

        private StatusPedidoRecargaEnum(int codigo, string descricao)
        {
            Codigo = codigo;
            Descricao = descricao;
            Alias = descricao;
        }

        public int Codigo { get; }

        public string Descricao { get; }

        public string Alias { get; }

        public override string ToString()
        {
            return Alias;
        }
    }
}
