/*
 * Holds a single string id and defines no behaviour or other state.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AdicionarProdutoDTO
    {
        public string id { get; set; }
    }
}
