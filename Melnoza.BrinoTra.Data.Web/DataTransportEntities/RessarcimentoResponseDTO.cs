/*
 * Defines two internal types. RessarcimentoResponseDTO has an id, a values collection of
 * ResarcDTO, responseCode, message, message collections and four status flags, and ResarcDTO
 * carries only an id. Both implement INotifyPropertyChanged through an event that their
 * auto-properties do not raise.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;
using System.ComponentModel;


namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    internal class RessarcimentoResponseDTO : INotifyPropertyChanged
    {
        public long id { get; set; }
        public ICollection<ResarcDTO> values { get; set; }
        public int responseCode { get; set; }
        public string message { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }


        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Internal, so ResarcDTO items can appear only in code within this assembly.
    /// </summary>
    internal class ResarcDTO : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public long id { get; set; }
    }
}
