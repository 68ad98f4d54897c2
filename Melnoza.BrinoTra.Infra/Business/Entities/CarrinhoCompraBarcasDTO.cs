/*
 * Holds a list of items plus purchase, fee and total values; ValorTotal is stored as given and is
 * not computed from the other two.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CarrinhoCompraBarcasDTO
    {
        public List<ItemCarrinhoCompraBarcasDTO> Itens { get; set; }
        public double ValorCompra { get; set; }
        public double ValorTaxa { get; set; }
        public double ValorTotal { get; set; }
    }
}
