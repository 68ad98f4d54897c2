/*
 * Holds a reissued ticket: id, message, statusCode, frame, issueDate and expirationDate as
 * DateTime, and an imageBase64 string.
 */
using System;
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
	public class ReemitirTicketResponse
	{
		public string id { get; set; }
        public string message { get; set; }
        public int statusCode { get; set; }
        public string frame { get; set; }
        public DateTime issueDate { get; set; }
        public DateTime expirationDate { get; set; }
        public string imageBase64 { get; set; }
    }
}
