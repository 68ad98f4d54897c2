/*
 * Card copy request with card and user ids, delivery address parts and an itens number. It also
 * has organization fields for street, district, postal code, city and entCGC.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PedidoViaCartaoDTO
    {
        public long id { get; set; }
        public int carId { get; set; }
        public int usuarioId { get; set; }
        public string rua { get; set; }
        /// <summary>
        /// An int, so a house number containing letters cannot be stored here.
        /// </summary>
        public int numero { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string cidade { get; set; }
        public string estado { get; set; }
        public long itens { get; set; }
        public OrganizacaoPedidoViaCartaoDTO organizacao { get; set; }
    }

    public class OrganizacaoPedidoViaCartaoDTO
    {
        public string entEnd { get; set; }
        public string entBairro { get; set; }
        public string entCEP { get; set; }
        public string entCidade { get; set; }
        public string entCGC { get; set; }
    }
}
