/*
 * Response shape with ViagemDTO values, an untyped _messages collection, a _totalResults count and
 * four status flags. It uses the same layout as ParametrosResponseDTO.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ViagemResponseDTO
    {
        public ICollection<ViagemDTO> values { get; set; }
       
        public ICollection<object> _messages { get; set; }

        public int _totalResults { get; set; }

        public bool _success { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public bool _error { get; set; }

    }

}
