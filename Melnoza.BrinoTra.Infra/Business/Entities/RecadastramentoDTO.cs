/*
 * Groups per-host settings: an enabled flag, the allowed card types, and two collections whose
 * element types match what getPeriodos and getRecadastramentos return.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class RecadastramentoDTO
    {
        public int id { get; set; }
        public string host { get; set; }
        public bool habilitaRecadastramento { get; set; }
        public IList<TiposCartaoRecadastramentoDTO> tiposCartao { get; set; }

        public ICollection<ParametrosRecEstudantilDTO> Periodos { get; set; }
        public ICollection<GetRecadastramentoDTO> Recadastramentos { get; set; }
    }
}
