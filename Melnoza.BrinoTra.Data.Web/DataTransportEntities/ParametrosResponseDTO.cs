/*
 * Response shape with ParametrosDTO values, an untyped _messages collection, a _totalResults count
 * and four status flags. Unlike its sibling responses it has no errors, warnings or infos lists.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ParametrosResponseDTO
    {
        public ICollection<ParametrosDTO> values { get; set; }
        public ICollection<object> _messages { get; set; }
        public int _totalResults { get; set; }
        public bool _success { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public bool _error { get; set; }
    }
}
