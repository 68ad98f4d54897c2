/*
 * Element of RecadastramentoDTO.tiposCartao: a card type id with presencial and selecionaOrg
 * flags.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TiposCartaoRecadastramentoDTO
    {
        public int id { get; set; }
        public bool presencial { get; set; }
        public bool selecionaOrg { get; set; }
    }
}
