/*
 * Result of SalvarRecadastramento: the saved record's id, a photo string and the list of documents
 * stored with it.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class RecadastramentoSalvoDTO
    {
        public int id { get; set; }
        public string fotoRecadastroUsuario { get; set; }
        public List<DocumentosRecadastramento> documentosRecadastramento { get; set; }
    }
}
