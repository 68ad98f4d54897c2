/*
 * Result of a user deletion: a numeric code and a message.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ExcluirUsuarioDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
    }
}
