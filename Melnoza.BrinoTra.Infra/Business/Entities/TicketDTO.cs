/*
 * Holds a ticket's id, frame, dates and base64 image, plus a ValidadeTicketHoraMarcadaDTO window
 * and a DataHoraEmbarqueHoraMarcada instant.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TicketDTO
    {
        public string Id { get; set; }
        public string Frame { get; set; }
        public DateTime issueDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string imageBase64 { get; set; }
        public ValidadeTicketHoraMarcadaDTO ValidadeTicketHoraMarcada { get; set; }
        /// <summary>
        /// Because this is a non-nullable DateTime, an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime DataHoraEmbarqueHoraMarcada { get; set; }
    }
}
