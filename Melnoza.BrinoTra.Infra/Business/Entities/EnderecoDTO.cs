/*
 * Holds an address as strings plus a nested CidadeDTO, which stays null until something assigns
 * it.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class EnderecoDTO
    {
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public CidadeDTO cidade { get; set; }
    }
}
