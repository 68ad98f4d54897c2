/*
 * Response shape holding fotoRecadastroUsuario, a documentosRecadastramento list and an id,
 * followed by responseCode, message, message collections and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SalvarRecadastramentoResponseDTO
    {
        public string fotoRecadastroUsuario { get; set; }
        public List<DocumentosRecadastramento> documentosRecadastramento { get; set; }
        public int id { get; set; }
        public int responseCode { get; set; }
        public string message { get; set; }
        /// <summary>
        /// infos and warnings are concrete List&lt;object&gt;, while errors and _messages are
        /// ICollection interfaces of typed items.
        /// </summary>
        public List<object> infos { get; set; }
        public List<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public bool _error { get; set; }

    }
}
