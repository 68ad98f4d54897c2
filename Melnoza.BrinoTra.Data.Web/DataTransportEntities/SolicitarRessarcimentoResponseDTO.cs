/*
 * Response shape with orderId, ticketId and status strings, untyped warnings and infos, typed
 * errors and _messages, and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class SolicitarRessarcimentoResponseDTO : INotifyPropertyChanged
    {
        public string orderId { get; set; }
        public string ticketId { get; set; }
        public string status { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }

        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }

        /// <summary>
        /// Present to satisfy INotifyPropertyChanged. Assigning an auto-property does not raise it,
        /// so listeners get no notice from this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
