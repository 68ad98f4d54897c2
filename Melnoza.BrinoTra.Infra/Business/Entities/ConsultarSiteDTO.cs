/*
 * Holds one named parameter: id, name, value and an integer indAtivo flag.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ConsultarSiteDTO
    {
        public int id { get; set; }
        public string nomeParam { get; set; }
        public string valorParam { get; set; }
        public int indAtivo { get; set; }
    }
}
