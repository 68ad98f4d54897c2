/*
 * Response shape whose values list holds ParametrosRecEstudantilDTO items, alongside typed error,
 * warning, info and message lists and four status flags. Every member is an auto-property, so
 * nothing is validated or derived here.
 */
using System.Collections.Generic;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ObterParametrosAppResponseDTO
    {
        public IList<ParametrosRecEstudantilDTO> values { get; set; }
        public IList<ErrorDTO> errors { get; set; }
        public IList<WarningDTO> warnings { get; set; }
        public IList<InfoDTO> infos { get; set; }
        public IList<MessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
