/*
 * Holds a DataMinima and DataMaxima pair; nothing here enforces that the minimum comes before the
 * maximum.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ValidadeTicketHoraMarcadaDTO
    {
        public DateTime DataMinima { get; set; }
        public DateTime DataMaxima { get; set; }
    }
}
