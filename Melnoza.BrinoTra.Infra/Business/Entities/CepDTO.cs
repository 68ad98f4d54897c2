/*
 * Holds four address strings, rua, bairro, uf and cidade, and has no behaviour.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class CepDTO
    {
        public string rua { get; set; }
        public string bairro { get; set; }
        public string uf { get; set; }
        public string cidade { get; set; }
    }
}
