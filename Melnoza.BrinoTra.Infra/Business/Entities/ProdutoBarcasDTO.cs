/*
 * Holds one product as ObterProduto returns it; created and updated are plain strings, so any date
 * parsing is left to whoever reads them.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ProdutoBarcasDTO
    {
        public string id { get; set; }
        public string description { get; set; }
        public int productValue { get; set; }
        public bool calculoPercentual { get; set; }
        public int version { get; set; }
        public bool deleted { get; set; }
        public string created { get; set; }
        public string updated { get; set; }
    }
}
