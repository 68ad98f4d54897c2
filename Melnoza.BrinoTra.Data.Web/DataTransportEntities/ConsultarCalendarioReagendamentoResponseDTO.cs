/*
 * Carries rescheduling dates in values, along with responseCode, message, warning, error, info and
 * message collections, and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ConsultarCalendarioReagendamentoResponseDTO
    {
        public ICollection<DataReagendamentoDTO> values { get; set; }
        /// <summary>
        /// An int, so it is 0 until it is assigned.
        /// </summary>
        public int responseCode { get; set; }
        public string message { get; set; }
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
