/*
 * Carries charges as CobrancaDTO entries with a code and a message, using public fields instead of
 * properties.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class buscarCobrancaResponseDTO
    {
        public int codigo;
        public string mensagem;
        public ICollection<CobrancaDTO> cobrancas;
    }
}
