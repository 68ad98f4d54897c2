/*
 * Carries a user sign-up result: a code, a message, the new user id as a string, a
 * FuncionalidadeDTO, templates, notice collections and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class CadastrarUsuarioResponseDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public string usuarioId { get; set; }
        /// <summary>
        /// Holds one FuncionalidadeDTO object, not a collection, even though the name is plural.
        /// </summary>
        public FuncionalidadeDTO funcionalidades { get; set; }
        public ICollection<TemplateDTO> templates { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
