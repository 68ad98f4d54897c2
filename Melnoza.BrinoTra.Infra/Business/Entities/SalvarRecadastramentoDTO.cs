/*
 * Has the same shape as SalvarCadastramentoDTO but is keyed by the numeroSerieCartao string
 * instead of itemPedido; imagemSelf is a string, so any image must already be in text form when it
 * is assigned.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class SalvarRecadastramentoDTO
    {
        public int idUsuario { get; set; }
        public string numeroSerieCartao { get; set; }
        public int idPeriodo { get; set; }
        public int idOrganizacao { get; set; }
        public int idAgendamentoRecadastramento { get; set; }
        public string imagemSelf { get; set; }
        public List<DocumentosCadastramentoDTO> documentosRecadastramento { get; set; }
    }
}
