/*
 * Holds a city's id, its descricao and the id of its state.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CidadeDTO
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public int estadoId { get; set; }
    }
}
