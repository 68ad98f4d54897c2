/*
 * Internal response shape with Codigo, Mensagem and a pedidos collection of PedidoViaCartaoDTO,
 * matching SolicitarPrimeiraViaResponseDTO member for member.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    class SolicitarSegundaViaResponseDTO
    {
        public int Codigo { get; set; }

        public string Mensagem { get; set; }

        public ICollection<PedidoViaCartaoDTO> pedidos { get; set; }
    }
}
