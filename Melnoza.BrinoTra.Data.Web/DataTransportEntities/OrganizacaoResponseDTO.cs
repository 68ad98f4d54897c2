/*
 * Response shape for OrganizacaoDTO values, with typed error, warning, info and message lists,
 * four status flags and a _totalResults count. It matches OrganizacoesResponseDTO member for
 * member.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class OrganizacaoResponseDTO : INotifyPropertyChanged
    {
        public IList<OrganizacaoDTO> values { get; set; }
        public IList<ErrorDTO> errors { get; set; }
        public IList<WarningDTO> warnings { get; set; }
        public IList<InfoDTO> infos { get; set; }
        public IList<MessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }

        public int _totalResults { get; set; }
        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged; assigning one of the auto-properties here
        /// does not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
