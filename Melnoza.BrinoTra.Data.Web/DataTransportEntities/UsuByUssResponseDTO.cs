/*
 * Paged response shape: UsuByUssDTO values, a codigo, untyped infos and warnings, typed errors and
 * _messages, four status flags, and the _totalResults, _pageSize, _pageIndex and _totalPages ints.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class UsuByUssResponseDTO
    {
        public ICollection<UsuByUssDTO> values { get; set; }

        public int codigo { get; set; }

        public ICollection<object> infos { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }


        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public int _totalResults { get; set; }
        /// <summary>
        /// The paging ints are stored as given and none is derived from another, so _totalPages is
        /// not recomputed here from _totalResults and _pageSize.
        /// </summary>
        public int _pageSize { get; set; }
        public int _pageIndex { get; set; }
        public int _totalPages { get; set; }

    }

}
