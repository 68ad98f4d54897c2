/*
 * Carries re-registration schedule entries in values, typed error, warning, info and message
 * lists, four status flags, and a separate total count in _totalResults.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class AgendamentoRecadastramentoResponse
    {
        /// <summary>
        /// values is an ICollection, while the notice members are IList and so also allow reading
        /// by index.
        /// </summary>
        public ICollection<AgendamentoRecadastramentoDTO> values { get; set; }
        public IList<ErrorDTO> errors { get; set; }
        public IList<WarningDTO> warnings { get; set; }
        public IList<InfoDTO> infos { get; set; }
        public IList<MessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public int _totalResults { get; set; }
    }
}
