/*
 * Re-registration record with status text, card, organization and schedule references by id, the
 * period, and an inspection justification.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class GetRecadastramentoDTO
    {
        public int id { get; set; }
        /// <summary>
        /// Raw status code; StatusRecadastramentoEnum.Get maps it to an entry and yields null for
        /// unknown values.
        /// </summary>
        public string statusRecad { get; set; }
        public Cartao cartao { get; set; }
        public GetRecadastramentoOrganizacaoDTO organizacao { get; set; }
        public GetRecadastramentoAgendaDTO agendaRecad { get; set; }
        public ParametrosRecEstudantilDTO periodoRecadastramento { get; set; }
        public GetRecadastramentoInspecaoDTO inspectionResult { get; set; }
    }

    public class GetRecadastramentoOrganizacaoDTO
    {
        public int id { get; set; }
    }

    public class GetRecadastramentoAgendaDTO
    {
        public int id { get; set; }
    }

    public class GetRecadastramentoInspecaoDTO
    {
        public string justificativa { get; set; }
    }
}
