/*
 * Result of SolicitarSegundaVia: codigo, mensagem and a collection of PedidoViaCartaoDTO, field
 * for field like SolicitarPrimeiraViaDTO.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class SolicitarSegundaViaDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public ICollection<PedidoViaCartaoDTO> pedidos { get; set; }
    }
}
