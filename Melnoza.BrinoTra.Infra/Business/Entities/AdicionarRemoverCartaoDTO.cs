/*
 * Reports an outcome as a success flag together with a message text.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AdicionarRemoverCartaoDTO
    {
        public bool Sucesso { get; set; }
        public string Mensagem { get; set; }
    }
}
