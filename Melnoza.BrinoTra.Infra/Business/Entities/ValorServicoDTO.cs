/*
 * Returned by ValorServico: a double valor and a hasValor flag kept as a separate bool.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ValorServicoDTO
    {
        public double valor { get; set; }
        public bool hasValor { get; set; }
    }
}
