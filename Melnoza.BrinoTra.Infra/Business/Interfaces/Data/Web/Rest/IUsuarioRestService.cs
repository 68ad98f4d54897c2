/*
 * Declares the REST contract for user accounts: registration, login with credentials or a
 * social-network token, lookups by login, id or an int uss, postal-code queries, profile updates,
 * password recovery and change, and account deletion. Each call begins with a base URL and a
 * PracaSegurancaDTO.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IUsuarioRestService
    {
        /// <summary>
        /// There are three registration overloads: this one with a birth date, the next without it,
        /// and the last adding nomeResponsavel and cpfResponsavel. All three take login and senha
        /// after telefone and take the city as an int id.
        /// </summary>
        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string cpf, string nome, string dataNascimento, string email, string telefone, string login, string senha, string logradouro, string numero, string complemento, string bairro, string cep, int cidadeId);

        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string cpf, string nome, string email, string telefone, string login, string senha, string logradouro, string numero, string complemento, string bairro, string cep, int cidadeId);

        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string cpf, string nome, string dataNascimento, string email, string telefone, string login, string senha, string logradouro, string numero, string complemento, string bairro, string cep, int cidadeId, string nomeResponsavel, string cpfResponsavel);

        Task<UsuarioAutenticadoDTO> AutenticarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, string senha);

        Task<UsuarioAutenticadoDTO> AutenticarUsuarioSocial(string urlBase, PracaSegurancaDTO pracaSeguranca, RedeSocialEnum redeSocial, string token);

        /// <summary>
        /// throwErrors defaults to true, so a caller must pass false explicitly to opt out. The
        /// overload below adds an idUsuario before the flag.
        /// </summary>
        Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, bool throwErrors = true);

        Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, string idUsuario, bool throwErrors = true);

        Task<UsuByUssDTO> ConsultarUsuPeloUss(string urlBase, PracaSegurancaDTO pracaSeguranca, int uss);

        Task<CepDTO> ConsultarCep(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep);

        Task<AtualizarUsuarioDTO> AtualizarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario, string nome, string telefone, EnderecoDTO endereco);

        Task<EsqueciSenhaDTO> EsqueciSenha(string urlBase, PracaSegurancaDTO pracaSeguranca, string login);

        Task<EsqueciSenhaDTO> AlterarSenha(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, string codigoAcesso, string novaSenha);

        Task<EmailAdmDTO> ConsultarEmailAdm(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<ConsultarSiteDTO> HabilitarPopUpSite(string urlBase, PracaSegurancaDTO pracaSeguranca);

        /// <summary>
        /// Names its first argument host where the others use urlBase, and also takes the system
        /// user, the email and the password.
        /// </summary>
        Task<ExcluirUsuarioDTO> ExcluirUsuarioSistema(string host, PracaSegurancaDTO pracaSeguranca, string usuarioSistema, string email, string senha);
    }
}
