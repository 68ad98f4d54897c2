/*
 * Response shape with Codigo, Mensagem and a pedidos collection of PedidoViaCartaoDTO;
 * SolicitarSegundaViaResponseDTO has the same members.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SolicitarPrimeiraViaResponseDTO
    {
        public int Codigo { get; set; }

        public string Mensagem { get; set; }

        public ICollection<PedidoViaCartaoDTO> pedidos { get; set; }
    }
}
