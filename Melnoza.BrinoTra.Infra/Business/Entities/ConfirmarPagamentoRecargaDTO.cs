/*
 * Carries a success flag together with a numeric codigo and a mensagem.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ConfirmarPagamentoRecargaDTO
    {
        public bool Sucesso { get; set; }
        public int codigo { get; set; }
        public string mensagem { get; set; }
    }
}
