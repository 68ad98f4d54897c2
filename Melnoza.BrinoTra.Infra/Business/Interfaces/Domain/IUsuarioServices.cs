/*
 * Declares the domain user contract: registration by password or social id, login, lookups,
 * postal-code queries, profile updates, password recovery and change, admin email, site pop-up
 * flag, account deletion, and fetching social-network profiles from an access token. Most calls
 * take a base URL and a PracaSegurancaDTO, which different members name segurancaPraca,
 * pracaSeguranca or rawDescriptografado.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IUsuarioServices
    {
        /// <summary>
        /// These registration overloads put senha before telefone and take a CidadeDTO.
        /// IUsuarioRestService puts login and senha after telefone and takes an int city id, so
        /// positional arguments must follow each signature.
        /// </summary>
        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string cpf, string nome, string dataNascimento, string email, string senha, string telefone, string logradouro, string numero, string complemento, string bairro, string cep, CidadeDTO cidade);

        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string cpf, string nome, string email, string senha, string telefone, string logradouro, string numero, string complemento, string bairro, string cep, CidadeDTO cidade);

        Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string cpf, string nome, string dataNascimento, string email, string senha, string telefone, string logradouro, string numero, string complemento, string bairro, string cep, CidadeDTO cidade, string nomeReponsavel, string cpfResponsavel);

        /// <summary>
        /// The social variant has no password and takes idSocial and a RedeSocialEnum instead.
        /// </summary>
        Task<UsuarioAutenticadoDTO> CadastrarUsuarioSocial(string urlBase, PracaSegurancaDTO segurancaPraca, string cpf, string nome, string email, string telefone, string logradouro, string numero, string complemento, string bairro, string cep, CidadeDTO cidade, string idSocial, RedeSocialEnum redeSocial);

        Task<UsuarioAutenticadoDTO> AutenticarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string login, string senha);

        Task<UsuarioAutenticadoDTO> AutenticarUsuarioSocial(string urlBase, PracaSegurancaDTO segurancaPraca, RedeSocialEnum redeSocial, string token);

        /// <summary>
        /// This overload names its flag throwWebServiceErrors and the later one names it
        /// throwErrors; both default to true.
        /// </summary>
        Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string login, bool throwWebServiceErrors = true);

        Task<UsuByUssDTO> ConsultarUsuPeloUss(string urlBase, PracaSegurancaDTO segurancaPraca, int uss);

        Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, string idUsuario, bool throwErrors = true);

        Task<CepDTO> ConsultarCep(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep);

        Task<AtualizarUsuarioDTO> AtualizarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario, string nome, string telefone, EnderecoDTO endereco);

        Task<EsqueciSenhaDTO> EsqueciSenha(string urlBase, PracaSegurancaDTO segurancaPraca, string login);

        Task<EsqueciSenhaDTO> AlterarSenha(string urlBase, PracaSegurancaDTO segurancaPraca, string login, string codigoAcesso, string novaSenha);

        /// <summary>
        /// The two profile lookups take only an access token, with no URL or security data.
        /// </summary>
        Task<FacebookProfileDTO> GetFacebookProfile(string accessToken);

        Task<GoogleProfileDTO> GetGoogleProfile(string accessToken);

        Task<EmailAdmDTO> ConsultarEmailAdm(string urlBase, PracaSegurancaDTO segurancaPraca);

        Task<ConsultarSiteDTO> HabilitarPopUpSite(string host, PracaSegurancaDTO rawDescriptografado);

        Task<ExcluirUsuarioDTO> ExcluirUsuarioSistema(string host, PracaSegurancaDTO rawDescriptografado, string usuarioSistema, string email, string senha);
    }
}
