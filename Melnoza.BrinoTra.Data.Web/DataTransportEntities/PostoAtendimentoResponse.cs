/*
 * Response shape for PostoAtendimentoDTO values, with typed error, warning, info and message
 * lists, four status flags and a _totalResults count.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    /// <summary>
    /// Internal by default, so this class is visible only inside this assembly.
    /// </summary>
    class PostoAtendimentoResponse
    {
        public IList<PostoAtendimentoDTO> values { get; set; }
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
