/*
 * Bookable slot at a service point: a schedule id with start and end times.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PeriodoPostoAtendimentoDTO
    {
        public int idAgendamento { get; set; }
        public DateTime inicioAtendimento { get; set; }
        public DateTime fimAtendimento { get; set; }
    }
}
