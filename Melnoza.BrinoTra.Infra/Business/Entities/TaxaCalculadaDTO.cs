/*
 * Holds a double valorTaxa, a mensagem and a collection of DetalheTaxaDTO details, which stays
 * null unless it is set.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TaxaCalculadaDTO
    {
        public string mensagem { get; set; }
        public double valorTaxa { get; set; }
        public ICollection<DetalheTaxaDTO> detalhes { get; set; }
    }
}
