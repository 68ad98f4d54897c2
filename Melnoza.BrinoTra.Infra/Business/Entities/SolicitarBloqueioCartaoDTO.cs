/*
 * Result of SolicitarBloqueioCartao: a numeric codigo, a mensagem and the pedidoId as a string.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class SolicitarBloqueioCartaoDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public string pedidoId { get; set; }
    }
}
