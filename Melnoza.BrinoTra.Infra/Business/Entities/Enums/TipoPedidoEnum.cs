using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities.Enums
{
    /// <summary>
    /// Order type. Codigo is PedidoDTO.tipoPedido (the card requests are 2, 3, 4 and 12, and
    /// 4 is the first copy) and the payment orderType; CodigoMelnoza goes into the recharge
    /// service's URLs and bodies and carries the same number.
    /// </summary>
    public class TipoPedidoEnum
    {
        public static readonly TipoPedidoEnum RecargaCartao = new TipoPedidoEnum(1, "Recarga de Cartão");
        public static readonly TipoPedidoEnum SegundaViaCartao = new TipoPedidoEnum(2, "Segunda Via de Cartão");
        public static readonly TipoPedidoEnum BloquearViaCartao = new TipoPedidoEnum(3, "Bloqueio de Cartão");
        public static readonly TipoPedidoEnum PrimeriaViaCartao = new TipoPedidoEnum(4, "Primeira Via de Cartão");
        public static readonly TipoPedidoEnum Ticket = new TipoPedidoEnum(5, "Ticket");
        public static readonly TipoPedidoEnum Ressarcimento = new TipoPedidoEnum(6, "Ressarcimento");
        public static readonly TipoPedidoEnum PrimeiraViaComRecarga = new TipoPedidoEnum(12, "Primeira Via com Recarga");

        private static readonly List<TipoPedidoEnum> _lista = new List<TipoPedidoEnum>
        {
            RecargaCartao, SegundaViaCartao, BloquearViaCartao, PrimeriaViaCartao, Ticket, Ressarcimento, PrimeiraViaComRecarga
        };

        private TipoPedidoEnum(int codigo, string descricao)
        {
            Codigo = codigo;
            CodigoMelnoza = codigo;
            Descricao = descricao;
        }

        public int Codigo { get; }

        public int CodigoMelnoza { get; }

        public string Descricao { get; }

        public static TipoPedidoEnum GetEnum(int codigo)
        {
            return _lista.FirstOrDefault(t => t.Codigo == codigo);
        }
    }
}
