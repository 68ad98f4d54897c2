/*
 * Pairs a numeric result code with a message text and holds nothing else.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class AtualizarUsuarioDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
    }
}
