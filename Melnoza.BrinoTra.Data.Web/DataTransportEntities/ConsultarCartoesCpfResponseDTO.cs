/*
 * Carries the cards returned by a Cpf query as CartaoDTO entries, with a code and a message.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarCartoesCpfResponseDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public ICollection<CartaoDTO> Cartoes { get; set; }
    }
}
