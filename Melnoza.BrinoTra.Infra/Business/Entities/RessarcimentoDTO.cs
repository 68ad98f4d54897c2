/*
 * Holds two long day counts, dias and DiasRessarcimento, which are set independently with no link
 * between them.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class RessarcimentoDTO
    {
        public long dias { get; set; }
        public long DiasRessarcimento { get; set; }
    }
}
