/*
 * Holds a user's string id, cpf, nome, email, telefone and login plus an EnderecoDTO; other DTOs
 * here keep user ids as int.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class UsuarioDTO
    {
        public string id { get; set; }
        public string cpf { get; set; }
        public string nome { get; set; }
        public string email { get; set; }
        public string telefone { get; set; }
        public string login { get; set; }
        public EnderecoDTO endereco { get; set; }
    }
}
