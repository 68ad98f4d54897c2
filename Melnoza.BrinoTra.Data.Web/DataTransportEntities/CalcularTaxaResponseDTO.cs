/*
 * Carries a computed fee as a double in valorTaxa, with its breakdown in detalhes, plus a code and
 * a message.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class CalcularTaxaResponseDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public double valorTaxa { get; set; }
        public ICollection<DetalheTaxaDTO> detalhes { get; set; }
    }
}
