/*
 * Result of a forgotten-password request: a success flag, a code and a message.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class EsqueciSenhaDTO
    {
        public bool Sucesso { get; set; }
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
    }
}
