/*
 * Carries an address found by postal code as street, state, district and city strings. It also has
 * a birthDate string and the usual notice collections and status flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class CepResponse
    {
        public string rua { get; set; }
        public string uf { get; set; }

        public string bairro { get; set; }
        public string cidade { get; set; }

        /// <summary>
        /// Kept as text, so any parsing into a date falls to the caller.
        /// </summary>
        public string birthDate { get; set; }

        public ICollection<object> infos { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
