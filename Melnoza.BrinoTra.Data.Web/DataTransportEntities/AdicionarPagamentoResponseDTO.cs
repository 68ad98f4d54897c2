/*
 * Carries the result of adding a payment as a code, a message and a numeric id, plus warning,
 * error, info and message collections and four status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class AdicionarPagamentoResponseDTO
    {
        public int responseCode { get; set; }
        public string message { get; set; }
        /// <summary>
        /// An int, so it holds 0 until it is set.
        /// </summary>
        public int id { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
