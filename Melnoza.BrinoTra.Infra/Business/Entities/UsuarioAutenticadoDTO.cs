/*
 * Holds usuarioId, the NaoEncontrado and novaSenha flags, a Mensagem, a FuncionalidadeDTO and a
 * TemplateDTO collection; the reference members stay null unless set.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class UsuarioAutenticadoDTO
    {
        public string usuarioId { get; set; }
        public bool NaoEncontrado { get; set; }
        public string Mensagem { get; set; }
        public bool novaSenha { get; set; }
        public FuncionalidadeDTO funcionalidade { get; set; }
        public ICollection<TemplateDTO> templates { get; set; }
    }
}
