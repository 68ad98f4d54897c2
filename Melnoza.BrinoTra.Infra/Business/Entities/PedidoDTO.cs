/*
 * Order with id, status, date text, amount, type, items and charges, plus a boleto URL.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PedidoDTO
    {
        public string PedidoId { get; set; }
        public string Status { get; set; }
        public string DataPedido { get; set; }
        public double Valor { get; set; }
        /// <summary>
        /// Type code kept as text, so it must be parsed before it is passed to
        /// TipoPedidoEnum.GetEnum, which takes an int.
        /// </summary>
        public string tipoPedido { get; set; }
        public ICollection<ItemPedidoDTO> Itens { get; set; }
        public ICollection<CobrancaPedidoDTO> charging { get; set; }

        public string UrlBoleto { get; set; }
    }

    public class CobrancaPedidoDTO
    {
        public string formaPagamento { get; set; }
        public double valorCobranca { get; set; }
        public string CodPix { get; set; }
        public string ImageQr { get; set; }
        public string ExpirationDate { get; set; }
    }
}
