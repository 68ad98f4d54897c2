/*
 * Holds an integer Id and a Descricao string for one card type.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class TipoCartaoDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
    }
}
