/*
 * Carries card history entries in values, alongside typed error, warning, info and message lists
 * and four status flags.
 */
using System.Collections.Generic;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class CardHistoryResponseDTO
    {
        /// <summary>
        /// An IList, so entries keep their order and can be read by index.
        /// </summary>
        public IList<CardHistoryDTO> values { get; set; }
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
