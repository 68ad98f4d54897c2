/*
 * Re-registration period with a name, start and end dates, and the card types it applies to, each
 * wrapped in its own entry.
 */
using System;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ParametrosRecEstudantilDTO
    {
        public int id { get; set; }
        public string name { get; set; }
        public DateTime dataInicial { get; set; }
        public DateTime dataFinal { get; set; }
        public ICollection<CartaoPeriodoRecadastramentoDTO> cartoes { get; set; }
    }

    public class CartaoPeriodoRecadastramentoDTO
    {
        public TipoCartaoPedidoTicketDTO cardType { get; set; }
    }
}
