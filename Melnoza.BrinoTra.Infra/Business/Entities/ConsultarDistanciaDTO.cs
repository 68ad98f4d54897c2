/*
 * Mirrors a distance reply as rows, each row holding elements, and each element holding a distance
 * whose text is the only value kept. Any level may be null.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ConsultarDistanciaDTO
    {
        public List<ConsultarDistanciaLinhaDTO> rows { get; set; }
    }

    public class ConsultarDistanciaLinhaDTO
    {
        public List<ConsultarDistanciaElementoDTO> elements { get; set; }
    }

    public class ConsultarDistanciaElementoDTO
    {
        public ConsultarDistanciaValorDTO distance { get; set; }
    }

    public class ConsultarDistanciaValorDTO
    {
        public string text { get; set; }
    }
}
