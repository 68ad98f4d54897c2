/*
 * Generated ticket response: an id, a message, a status code, a frame string, and issue and expiry
 * times.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class GerarTicketDTO
    {
        public string id { get; set; }
        public string message { get; set; }
        public int statusCode { get; set; }
        public string frame { get; set; }
        public DateTime issueDate { get; set; }
        public DateTime expirationDate { get; set; }
    }
}
