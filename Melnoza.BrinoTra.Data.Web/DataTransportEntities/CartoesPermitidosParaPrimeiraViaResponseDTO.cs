/*
 * Carries the cards allowed for a first copy in cartoes, together with a code, a message, notice
 * collections and status flags. Being internal, it is visible only inside this assembly.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    internal class CartoesPermitidosParaPrimeiraViaResponseDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public ICollection<CartoesPermitidosParaPrimeiraViaDTO> cartoes { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
