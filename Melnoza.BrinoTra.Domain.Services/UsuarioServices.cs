/*
 * Validates user input for registration, login, password reset and related account operations,
 * then forwards each request to injected REST service interfaces and returns their DTOs as
 * received. Most calls go to the user REST service with the caller's base URL and
 * PracaSegurancaDTO, while the Facebook and Google profile lookups go to their own services with
 * only an access token. Where there is validation, it gathers every failing field into one
 * StringBuilder and throws a single DomainValidationException before any remote call is made.
 * Social accounts are keyed by a login of the form Descricao + "_" + social id, built the same way
 * when registering and when looking up. Each method catches and rethrows, so validation and
 * service exceptions reach the caller.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Text;
using System.Threading.Tasks;
namespace Melnoza.BrinoTra.Domain.Services
{
    /// <summary>
    /// Classe de serviço do usuário.
    /// </summary>
    public class UsuarioServices : DisposableObject, IUsuarioServices
    {
        #region Atributos protegidos da Classe
        /// <summary>
        /// Atributo de REST da entidade de usuário
        /// </summary>
        protected IUsuarioRestService _usuarioRestService;

        /// <summary>
        /// Serviço de Facebook
        /// </summary>
        protected IFacebookRestService _facebookRestService;

        /// <summary>
        /// Serviço de login via Google
        /// </summary>
        protected IGoogleRestService _googleRestService;
        #endregion

        #region Construtores
        /// <summary>
        /// Construtor da entidade de usuário
        /// </summary>
        /// <param name="usuarioRestService">Serviço de usuário</param>
        public UsuarioServices(IUsuarioRestService usuarioRestService, IFacebookRestService facebookRestService,
            IGoogleRestService googleRestService)
        {
            // The three services are stored without null checks, so a missing one only shows up as
            // a NullReferenceException when a method that uses it is first called. The fields are
            // protected, so subclasses can read or replace them.
            _usuarioRestService = usuarioRestService;
            _facebookRestService = facebookRestService;
            _googleRestService = googleRestService;
        }
        #endregion

        /// <summary>
        /// Realiza o cadastro de um usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">PracaSegurancaDTO</param>
        /// <param name="cpf">CPF</param>
        /// <param name="nome">Nome</param>
        /// <param name="email">E-mail</param>
        /// <param name="telefone">Telefone</param>
        /// <param name="senha">Senha</param>
        /// <param name="logradouro">Logradouro</param>
        /// <param name="numero">Número</param>
        /// <param name="complemento">Complemento</param>
        /// <param name="bairro">Bairro</param>
        /// <param name="cep">Cep</param>
        /// <param name="cidade">Cidade</param>
        /// <returns>Retorno o usuário com os dados para autenticação</returns>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase,
                                                                  PracaSegurancaDTO segurancaPraca,
                                                                  string cpf,
                                                                  string nome,
                                                                  string dataNascimento,
                                                                  string email,
                                                                  string senha,
                                                                  string telefone,
                                                                  string logradouro,
                                                                  string numero,
                                                                  string complemento,
                                                                  string bairro,
                                                                  string cep,
                                                                  CidadeDTO cidade)
        {
            // This overload takes a birth date. The try/catch rethrows the same exception object,
            // so the DomainValidationException built below and any failure from the REST call
            // reach the caller with their own types.
            try
            {
                // Messages are collected rather than thrown one by one, so a form with several
                // blank fields gets all of them back at once, one per line because of AppendLine.
                StringBuilder sb = new StringBuilder();

                // A value fails when it is null, empty or only whitespace, and IsNullOrWhiteSpace
                // alone already covers all three cases.
                if (string.IsNullOrEmpty(cpf) || string.IsNullOrWhiteSpace(cpf))
                {
                    sb.AppendLine("Informe o CPF");
                }

                if (string.IsNullOrEmpty(nome) || string.IsNullOrWhiteSpace(nome))
                {
                    sb.AppendLine("Informe o Nome");
                }

                if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
                {
                    sb.AppendLine("Informe o E-mail");
                }

                // The format check only asks that "@" and "." appear somewhere in the string, in
                // any order. For example, "ana@mail" fails because it has no dot, while "a.b@c"
                // passes. A null or empty email also fails this check, so it adds both this
                // message and "Informe o E-mail".
                if (email == null || !email.Contains("@") || !email.Contains("."))
                {
                    sb.AppendLine("Informe um email válido");
                }

                if (string.IsNullOrEmpty(senha) || string.IsNullOrWhiteSpace(senha))
                {
                    sb.AppendLine("Informe a Senha");
                }

                if (string.IsNullOrEmpty(logradouro) || string.IsNullOrWhiteSpace(logradouro))
                {
                    sb.AppendLine("Informe o Logradouro");
                }



                // This check also guards the cidade.id dereference in the REST call below, because
                // the throw happens first when cidade is null. Telefone, numero, complemento,
                // bairro, cep and dataNascimento are not checked and pass through as given.
                if (cidade == null)
                {
                    sb.AppendLine("Informe a Cidade");
                }

                // All checks have run before this test, so every failing field is listed, and
                // nothing is sent to the REST service while any message exists.
                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }

                // Parameters arrive in the order email, senha, telefone but are forwarded as
                // email, telefone, email, senha. The second email sits where
                // CadastrarUsuarioSocial passes its built login, and senha sits where it passes
                // idSocial, so a regular account uses its email as login. Only the city's id is
                // sent, not the whole CidadeDTO.
                return await _usuarioRestService.CadastrarUsuario(urlBase, segurancaPraca, cpf, nome, dataNascimento, email, telefone, email, senha, logradouro, numero, complemento, bairro, cep, cidade.id);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza o cadastro de um usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">PracaSegurancaDTO</param>
        /// <param name="cpf">CPF</param>
        /// <param name="nome">Nome</param>
        /// <param name="email">E-mail</param>
        /// <param name="telefone">Telefone</param>
        /// <param name="senha">Senha</param>
        /// <param name="logradouro">Logradouro</param>
        /// <param name="numero">Número</param>
        /// <param name="complemento">Complemento</param>
        /// <param name="bairro">Bairro</param>
        /// <param name="cep">Cep</param>
        /// <param name="cidade">Cidade</param>
        /// <returns>Retorno o usuário com os dados para autenticação</returns>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase,
                                                                  PracaSegurancaDTO segurancaPraca,
                                                                  string cpf,
                                                                  string nome,
                                                                  string email,
                                                                  string senha,
                                                                  string telefone,
                                                                  string logradouro,
                                                                  string numero,
                                                                  string complemento,
                                                                  string bairro,
                                                                  string cep,
                                                                  CidadeDTO cidade)
        {
            // This overload has the same rules and messages as the birth-date overload, for
            // callers without a birth date; the only difference is that no dataNascimento is
            // forwarded.
            try
            {
                StringBuilder sb = new StringBuilder();

                if (string.IsNullOrEmpty(cpf) || string.IsNullOrWhiteSpace(cpf))
                {
                    sb.AppendLine("Informe o CPF");
                }

                if (string.IsNullOrEmpty(nome) || string.IsNullOrWhiteSpace(nome))
                {
                    sb.AppendLine("Informe o Nome");
                }

                if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
                {
                    sb.AppendLine("Informe o E-mail");
                }

                if (email == null || !email.Contains("@") || !email.Contains("."))
                {
                    sb.AppendLine("Informe um email válido");
                }

                if (string.IsNullOrEmpty(senha) || string.IsNullOrWhiteSpace(senha))
                {
                    sb.AppendLine("Informe a Senha");
                }

                if (string.IsNullOrEmpty(logradouro) || string.IsNullOrWhiteSpace(logradouro))
                {
                    sb.AppendLine("Informe o Logradouro");
                }



                if (cidade == null)
                {
                    sb.AppendLine("Informe a Cidade");
                }

                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }

                // The argument order matches the other overloads: the email is sent twice, once as
                // e-mail and once in the login position, followed by senha.
                return await _usuarioRestService.CadastrarUsuario(urlBase, segurancaPraca, cpf, nome, email, telefone, email, senha, logradouro, numero, complemento, bairro, cep, cidade.id);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza o cadastro de um usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">PracaSegurancaDTO</param>
        /// <param name="cpf">CPF</param>
        /// <param name="nome">Nome</param>
        /// <param name="email">E-mail</param>
        /// <param name="telefone">Telefone</param>
        /// <param name="senha">Senha</param>
        /// <param name="logradouro">Logradouro</param>
        /// <param name="numero">Número</param>
        /// <param name="complemento">Complemento</param>
        /// <param name="bairro">Bairro</param>
        /// <param name="cep">Cep</param>
        /// <param name="cidade">Cidade</param>
        /// <returns>Retorno o usuário com os dados para autenticação</returns>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase,
                                                                  PracaSegurancaDTO segurancaPraca,
                                                                  string cpf,
                                                                  string nome,
                                                                  string dataNascimento,
                                                                  string email,
                                                                  string senha,
                                                                  string telefone,
                                                                  string logradouro,
                                                                  string numero,
                                                                  string complemento,
                                                                  string bairro,
                                                                  string cep,
                                                                  CidadeDTO cidade,
                                                                  string nomeReponsavel,
                                                                  string cpfResponsavel)
        {
            // This overload extends the birth-date version with nomeReponsavel and cpfResponsavel.
            // Neither is validated here; both are appended after the city id in the REST call, so
            // blank values are forwarded unchanged.
            try
            {
                StringBuilder sb = new StringBuilder();

                if (string.IsNullOrEmpty(cpf) || string.IsNullOrWhiteSpace(cpf))
                {
                    sb.AppendLine("Informe o CPF");
                }

                if (string.IsNullOrEmpty(nome) || string.IsNullOrWhiteSpace(nome))
                {
                    sb.AppendLine("Informe o Nome");
                }

                if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
                {
                    sb.AppendLine("Informe o E-mail");
                }

                if (email == null || !email.Contains("@") || !email.Contains("."))
                {
                    sb.AppendLine("Informe um email válido");
                }

                if (string.IsNullOrEmpty(senha) || string.IsNullOrWhiteSpace(senha))
                {
                    sb.AppendLine("Informe a Senha");
                }

                if (string.IsNullOrEmpty(logradouro) || string.IsNullOrWhiteSpace(logradouro))
                {
                    sb.AppendLine("Informe o Logradouro");
                }



                if (cidade == null)
                {
                    sb.AppendLine("Informe a Cidade");
                }

                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }

                return await _usuarioRestService.CadastrarUsuario(urlBase, segurancaPraca, cpf, nome, dataNascimento, email, telefone, email, senha, logradouro, numero, complemento, bairro, cep, cidade.id, nomeReponsavel, cpfResponsavel);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Registers a user who signs in through a social network. Unlike the password signups,
        /// there is no password and no e-mail format check, but cpf, nome, email, logradouro and
        /// cidade must still be non-blank. The street message reads "Informe a Rua" instead of
        /// "Informe o Logradouro".
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuarioSocial(string urlBase,
                                                                  PracaSegurancaDTO segurancaPraca,
                                                                  string cpf,
                                                                  string nome,
                                                                  string email,
                                                                  string telefone,
                                                                  string logradouro,
                                                                  string numero,
                                                                  string complemento,
                                                                  string bairro,
                                                                  string cep,
                                                                  CidadeDTO cidade,
                                                                  string idSocial,
                                                                  RedeSocialEnum redeSocial)
        {
            try
            {
                #region Cadastro Usuario Social
                StringBuilder sb = new StringBuilder();

                if (string.IsNullOrEmpty(cpf) || string.IsNullOrWhiteSpace(cpf))
                {
                    sb.AppendLine("Informe o CPF");
                }


                if (string.IsNullOrEmpty(nome) || string.IsNullOrWhiteSpace(nome))
                {
                    sb.AppendLine("Informe o Nome");
                }

                if (string.IsNullOrEmpty(email) || string.IsNullOrWhiteSpace(email))
                {
                    sb.AppendLine("Informe o E-mail");
                }

                if (string.IsNullOrEmpty(logradouro) || string.IsNullOrWhiteSpace(logradouro))
                {
                    sb.AppendLine("Informe a Rua");
                }



                if (cidade == null)
                {
                    sb.AppendLine("Informe a Cidade");
                }

                // All five checks run before this point. For example, a blank nome and a null
                // cidade give an exception text of two lines, in check order.
                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }

                // Builds the social login. For Facebook with idSocial "123", the login is
                // Facebook's Descricao followed by "_123". Networks are compared by Codigo, not by
                // reference. A network other than Facebook or Google leaves login as string.Empty,
                // and it is forwarded that way.
                string login = string.Empty;
                if (redeSocial.Codigo == RedeSocialEnum.Facebook.Codigo)
                {
                    login = RedeSocialEnum.Facebook.Descricao + "_" + idSocial;
                }
                else if (redeSocial.Codigo == RedeSocialEnum.Google.Codigo)
                {
                    login = RedeSocialEnum.Google.Descricao + "_" + idSocial;
                }

                // Uses the REST overload without dataNascimento. Login fills the slot that carries
                // the email in a regular signup, and idSocial fills the password slot.
                // ConsultarUsuarioSocial rebuilds the same login to find this user again.
                return await _usuarioRestService.CadastrarUsuario(urlBase, segurancaPraca, cpf, nome, email, telefone, login, idSocial, logradouro, numero, complemento, bairro, cep, cidade.id);
                #endregion
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza a autenticação de um usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">PracaSegurancaDTO</param>
        /// <param name="login">Login</param>
        /// <param name="senha">Senha</param>
        /// <returns>Usuário autenticado</returns>
        public async Task<UsuarioAutenticadoDTO> AutenticarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string login, string senha)
        {
            // Both fields are checked before the call, and a blank login produces the message
            // "Informe o email".
            try
            {
                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(login) || string.IsNullOrWhiteSpace(login))
                {
                    sb.AppendLine("Informe o email");
                }
                if (string.IsNullOrEmpty(senha) || string.IsNullOrWhiteSpace(senha))
                {
                    sb.AppendLine("Informe a senha");
                }
                // With both fields blank, the exception carries two lines: "Informe o email" then
                // "Informe a senha".
                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }
                // The REST result is returned as is; this layer neither checks nor keeps it.
                UsuarioAutenticadoDTO usuarioAutenticado = await _usuarioRestService.AutenticarUsuario(urlBase, segurancaPraca, login, senha);
                return usuarioAutenticado;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza a autenticação de um usuário via rede social
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">PracaSegurancaDTO</param>
        /// <param name="redeSocial">Rede social</param>
        /// <param name="token">Token</param>
        /// <returns>Usuário autenticado</returns>
        public async Task<UsuarioAutenticadoDTO> AutenticarUsuarioSocial(string urlBase,
                                                                         PracaSegurancaDTO segurancaPraca,
                                                                         RedeSocialEnum redeSocial,
                                                                         string token)
        {
            // Nothing here checks the token or the network before the call, so the values from the
            // caller are forwarded unchanged.
            try
            {
                UsuarioAutenticadoDTO usuarioAutenticado = await _usuarioRestService.AutenticarUsuarioSocial(urlBase, segurancaPraca, redeSocial, token);

                return usuarioAutenticado;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Convenience overload that delegates to the five-argument ConsultarUsuario with an empty
        /// idUsuario, passing throwWebServiceErrors through as throwErrors.
        /// </summary>
        public async Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO segurancaPraca, string login, bool throwWebServiceErrors = true)
        {
            try
            {
                UsuarioDTO usuario = await ConsultarUsuario(urlBase, segurancaPraca, login, "", throwWebServiceErrors);
                return usuario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Looks up a user by the integer uss through the REST service with no local validation, so
        /// any value, including zero or a negative number, is forwarded.
        /// </summary>
        public async Task<UsuByUssDTO> ConsultarUsuPeloUss(string urlBase, PracaSegurancaDTO segurancaPraca, int uss)
        {
            try
            {
                UsuByUssDTO usuario = await _usuarioRestService.ConsultarUsuPeloUss(urlBase, segurancaPraca, uss);

                return usuario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza a consulta de um usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="pracaSeguranca">praca Seguranca</param>
        /// <param name="login">Login</param>
        /// <param name="idUsuario">Id do usuário</param>
        /// <param name="throwErrors">Indica se os erros do WS são lançados</param>
        /// <returns>Usuário consultado</returns>
        public async Task<UsuarioDTO> ConsultarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string login, string idUsuario, bool throwErrors = true)
        {
            // Login, idUsuario and throwErrors are forwarded unchanged, so whether web-service
            // errors throw is decided by the REST service from throwErrors.
            try
            {
                UsuarioDTO usuario = await _usuarioRestService.ConsultarUsuario(urlBase, pracaSeguranca, login, idUsuario, throwErrors);
                return usuario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza a consulta do endereço de um cep
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="pracaSeguranca">praca Seguranca</param>
        /// <param name="cep">Cep</param>
        /// <returns>Endereço</returns>
        public async Task<CepDTO> ConsultarCep(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep)
        {
            // The cep is forwarded as received, with no format, length or blank check here.
            try
            {
                CepDTO endereco = await _usuarioRestService.ConsultarCep(urlBase, pracaSeguranca, cep);
                return endereco;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Finds a social account by rebuilding the login that CadastrarUsuarioSocial stores:
        /// redeSocial.Descricao + "_" + socialId. Unlike the registration path, any network is
        /// accepted here, because Descricao is read directly instead of being matched against
        /// Facebook or Google. A null redeSocial throws before the call. It calls the four-argument
        /// REST ConsultarUsuario, which takes no idUsuario.
        /// </summary>
        public async Task<UsuarioDTO> ConsultarUsuarioSocial(string urlBase, PracaSegurancaDTO segurancaPraca, RedeSocialEnum redeSocial, string socialId, bool throwWebServiceErrors = true)
        {
            try
            {
                UsuarioDTO usuario = await _usuarioRestService.ConsultarUsuario(urlBase, segurancaPraca, redeSocial.Descricao + "_" + socialId, throwWebServiceErrors);
                return usuario;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Realiza o atualização do usuário
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="pracaSeguranca">praca Seguranca</param>
        /// <param name="idUsuario">Id do usuário que será atualizado</param>
        /// <param name="nome">Nome</param>
        /// <param name="telefone">Telefone</param>
        /// <param name="endereco">Endereço</param>
        /// <returns>Código de erro, Id do usuário e mensagem de erro caso ocorra</returns>
        public async Task<AtualizarUsuarioDTO> AtualizarUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario, string nome, string telefone, EnderecoDTO endereco)
        {
            try
            {
                // Nome, telefone and endereco are forwarded without local validation, so a null or
                // blank value reaches the REST service unchanged, and the returned DTO is passed
                // back as received.
                AtualizarUsuarioDTO atualizarUsuario = await _usuarioRestService.AtualizarUsuario(urlBase, pracaSeguranca, idUsuario, nome, telefone, endereco);
                return atualizarUsuario;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza o envio do email com a senha atual
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">Praca Senguranca</param>
        /// <param name="login">Login para envio do email</param>
        /// <returns></returns>
        public async Task<EsqueciSenhaDTO> EsqueciSenha(string urlBase, PracaSegurancaDTO segurancaPraca, string login)
        {
            try
            {
                // Only the login is required here. A blank login fails on its own with a direct
                // exception instead of going through a StringBuilder.
                if (string.IsNullOrEmpty(login) || string.IsNullOrWhiteSpace(login))
                {
                    throw new DomainValidationException("Informe o e-mail");
                }

                EsqueciSenhaDTO esqueciSenha = await _usuarioRestService.EsqueciSenha(urlBase, segurancaPraca, login);
                return esqueciSenha;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Realiza a alteração da senha do usuario
        /// </summary>
        /// <param name="urlBase">Url base do WS</param>
        /// <param name="segurancaPraca">Praca Senguranca</param>
        /// <param name="login">Login do usuario</param>
        /// <param name="codigoAcesso">Codigo de acesso recebido por email</param>
        /// <param name="novaSenha">Nova senha</param>
        /// <returns>Retorna o login do acesso e a data que foi solicitado</returns>
        public async Task<EsqueciSenhaDTO> AlterarSenha(string urlBase, PracaSegurancaDTO segurancaPraca, string login, string codigoAcesso, string novaSenha)
        {
            try
            {
                // All three fields are collected before throwing, so a request missing both the
                // code and the new password reports both. No rule on the length or content of
                // novaSenha is applied here.
                StringBuilder sb = new StringBuilder();
                if (string.IsNullOrEmpty(login) || string.IsNullOrWhiteSpace(login))
                {
                    sb.AppendLine("Informe o Login");
                }
                if (string.IsNullOrEmpty(codigoAcesso) || string.IsNullOrWhiteSpace(codigoAcesso))
                {
                    sb.AppendLine("Informe o código de acesso.");
                }
                if (string.IsNullOrEmpty(novaSenha) || string.IsNullOrWhiteSpace(novaSenha))
                {
                    sb.AppendLine("Informe a nova senha");
                }
                if (sb.Length > 0)
                {
                    throw new DomainValidationException(sb.ToString());
                }
                EsqueciSenhaDTO esqueciSenha = await _usuarioRestService.AlterarSenha(urlBase, segurancaPraca, login, codigoAcesso, novaSenha);
                return esqueciSenha;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Fetches the Facebook profile through the Facebook service. Unlike the user REST calls,
        /// it takes no base URL or PracaSegurancaDTO, only the access token, which is not checked
        /// here.
        /// </summary>
        public async Task<FacebookProfileDTO> GetFacebookProfile(string accessToken)
        {
            try
            {
                FacebookProfileDTO profile = await _facebookRestService.GetFacebookProfile(accessToken);
                return profile;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Same pattern as the Facebook lookup, using the Google service with only the access
        /// token.
        /// </summary>
        public async Task<GoogleProfileDTO> GetGoogleProfile(string accessToken)
        {
            try
            {
                GoogleProfileDTO profile = await _googleRestService.GetGoogleProfile(accessToken);
                return profile;
            }
            catch (Exception exc)
            {

                throw exc;
            }
        }

        /// <summary>
        /// Pass-through to the user REST service that takes no input beyond the base URL and the
        /// PracaSegurancaDTO.
        /// </summary>
        public async Task<EmailAdmDTO> ConsultarEmailAdm(string urlBase, PracaSegurancaDTO segurancaPraca)
        {
            try
            {
                EmailAdmDTO emailAdm = await _usuarioRestService.ConsultarEmailAdm(urlBase, segurancaPraca);
                return emailAdm;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Pass-through in which host takes the place of the base URL and rawDescriptografado the
        /// place of the PracaSegurancaDTO; the local variable named emailAdm holds a
        /// ConsultarSiteDTO.
        /// </summary>
        public async Task<ConsultarSiteDTO> HabilitarPopUpSite(string host, PracaSegurancaDTO rawDescriptografado)
        {
            try
            {
                ConsultarSiteDTO emailAdm = await _usuarioRestService.HabilitarPopUpSite(host, rawDescriptografado);
                return emailAdm;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Forwards usuarioSistema, email and senha without checking them here, unlike registration
        /// and login, so blank values reach the REST service.
        /// </summary>
        public async Task<ExcluirUsuarioDTO> ExcluirUsuarioSistema(string host, PracaSegurancaDTO rawDescriptografado, string usuarioSistema, string email, string senha)
        {
            try
            {
                ExcluirUsuarioDTO emailAdm = await _usuarioRestService.ExcluirUsuarioSistema(host, rawDescriptografado, usuarioSistema, email, senha);
                return emailAdm;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
