/*
 * Response shape for RecDocumentoDTO values: infos and warnings are untyped, while errors and
 * _messages are typed. These are followed by four status flags and a _totalResults count.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class RecDocumentoResponse
    {
        public ICollection<RecDocumentoDTO> values { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }


        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        /// <summary>
        /// Set independently of values; nothing here keeps it equal to values.Count.
        /// </summary>
        public int _totalResults { get; set; }

    }

}
