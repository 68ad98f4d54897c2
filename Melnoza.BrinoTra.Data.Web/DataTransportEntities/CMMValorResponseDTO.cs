/*
 * Carries a computed value in CmmResult together with a code, a message, notice collections and
 * status flags. The class is internal, so only this assembly can use it.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    internal class CMMValorResponseDTO
    {
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        /// <summary>
        /// A float, so it keeps about seven significant digits.
        /// </summary>
        public float CmmResult { get; set; }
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
