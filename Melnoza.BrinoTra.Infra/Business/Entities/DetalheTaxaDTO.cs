/*
 * Describes a fee through its operacao, a descricao and a humanised descricao text.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class DetalheTaxaDTO
    {
        public string operacao { get; set; }
        public string descricao { get; set; }
        public string descricaoHumanizada { get; set; }
    }
}
