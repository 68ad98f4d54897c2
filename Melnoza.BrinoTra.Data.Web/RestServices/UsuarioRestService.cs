/*
 * Wraps the user endpoints of a remote REST service under the "usuariosistema" path: registration,
 * password and social login, lookups, profile update, password recovery and change, admin
 * settings, and deletion. Every method follows the same sequence: build the URL from the caller's
 * base address, build an anonymous body whose property names become the request's field names,
 * open a fresh AsyncRestClient, set Basic authentication from the PracaSegurancaDTO, await
 * SendAsync, then check the response's codigo against CodeRestResultEnum. Problems are reported by
 * throwing RestException with a user-facing Portuguese message, and the response is then copied
 * into a DTO for the caller. No state is kept between calls, so the methods can be called in any
 * order.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    /// <summary>
    /// Stateless service class: each method gets its base URL and credentials as parameters, so one
    /// instance can serve any number of base addresses or credential sets.
    /// </summary>
    public class UsuarioRestService : MelnozaRestServices, IUsuarioRestService
    {
        /// <summary>
        /// Registers a user, including birth date, with a POST to "{urlBase}/usuariosistema". Null
        /// or Error responses throw, and NotFound is returned as a flag, not an exception.
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , string cpf
            , string nome
            , string dataNascimento
            , string email
            , string telefone
            , string login
            , string senha
            , string logradouro
            , string numero
            , string complemento
            , string bairro
            , string cep
            , int cidadeId
        )
        {
            try
            {
                // All three registration overloads post to this same endpoint and differ only in
                // the fields of the body.
                var _url = $"{urlBase}/usuariosistema";
                var _method = HttpMethod.Post;

                // The anonymous type's property names become the field names the server reads, so
                // renaming a property changes the request; dataNascimento is sent as
                // "dtNascimento" and the address nests a city object that carries only its id.
                var _body = new 
                {
                    cpf,
                    nome,
                    dtNascimento = dataNascimento,
                    email,
                    telefone,
                    login,
                    senha,
                    endereco = new
                    {
                        logradouro,
                        numero,
                        complemento,
                        bairro,
                        cep,
                        cidade = new
                        {
                            id = cidadeId
                        }
                    }
                };

                // A new client is created for each call and disposed when the using block ends, so
                // no connection or header state carries over between requests.
                using (var _client = new AsyncRestClient<CadastrarUsuarioResponseDTO>())
                {
                    // Credentials have to be set on the client before SendAsync; pracaSeguranca
                    // must not be null because its Authorization is read directly.
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    CadastrarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    // A null result stops processing here, before any field of the response is
                    // read.
                    if (_result == null)
                        throw new RestException("Erro no serviço de cadastro de usuário.");

                    // Any Error code is reported as a duplicate CPF, whatever message the server
                    // returned; the overload that takes responsible-person fields passes the
                    // server's message instead.
                    if (_result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Já existe um usuário cadastrado com esse CPF!");

                    // Codes other than Error reach this point, so NotFound is returned with
                    // NaoEncontrado set to true instead of being thrown, and the server's
                    // funcionalidades list is copied into the singular funcionalidade property.
                    UsuarioAutenticadoDTO _usuario = new UsuarioAutenticadoDTO
                    {
                        NaoEncontrado = (_result.codigo == (int)CodeRestResultEnum.NotFound),
                        usuarioId = _result.usuarioId,
                        funcionalidade = _result.funcionalidades,
                        templates = _result.templates,
                        Mensagem = _result.mensagem
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                // Every exception from the try block, including the RestException raised above, is
                // passed to the caller unchanged in type and message.
                throw ex;
            }
        }

        /// <summary>
        /// Same registration without a birth date: the body has no "dtNascimento" field at all, not
        /// an empty one; the checks and mapping are identical to the overload above.
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase
          , PracaSegurancaDTO pracaSeguranca
          , string cpf
          , string nome
          , string email
          , string telefone
          , string login
          , string senha
          , string logradouro
          , string numero
          , string complemento
          , string bairro
          , string cep
          , int cidadeId
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema";
                var _method = HttpMethod.Post;

                var _body = new
                {
                    cpf,
                    nome,
                    email,
                    telefone,
                    login,
                    senha,
                    endereco = new
                    {
                        logradouro,
                        numero,
                        complemento,
                        bairro,
                        cep,
                        cidade = new
                        {
                            id = cidadeId
                        }
                    }
                };

                using (var _client = new AsyncRestClient<CadastrarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    CadastrarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    if (_result == null)
                        throw new RestException("Erro no serviço de cadastro de usuário.");

                    // As in the first overload, every Error code is shown as a duplicate CPF.
                    if (_result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Já existe um usuário cadastrado com esse CPF!");

                    // NaoEncontrado is the only place where a NotFound result is signaled to the
                    // caller.
                    UsuarioAutenticadoDTO _usuario = new UsuarioAutenticadoDTO
                    {
                        NaoEncontrado = (_result.codigo == (int)CodeRestResultEnum.NotFound),
                        usuarioId = _result.usuarioId,
                        funcionalidade = _result.funcionalidades,
                        templates = _result.templates,
                        Mensagem = _result.mensagem
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Registration variant that adds nomeResponsavel and cpfResponsavel at the top level of
        /// the body, next to the address rather than inside it.
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> CadastrarUsuario(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , string cpf
            , string nome
            , string dataNascimento
            , string email
            , string telefone
            , string login
            , string senha
            , string logradouro
            , string numero
            , string complemento
            , string bairro
            , string cep
            , int cidadeId
            , string nomeResponsavel
            , string cpfResponsavel
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema";
                var _method = HttpMethod.Post;

                // Only this overload sends the responsible-person fields; the other two omit them
                // from the request entirely.
                var _body = new
                {
                    cpf,
                    nome,
                    dtNascimento = dataNascimento,
                    email,
                    telefone,
                    login,
                    senha,
                    endereco = new
                    {
                        logradouro,
                        numero,
                        complemento,
                        bairro,
                        cep,
                        cidade = new
                        {
                            id = cidadeId
                        }
                    },
                    nomeResponsavel,
                    cpfResponsavel
                };

                using (var _client = new AsyncRestClient<CadastrarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    CadastrarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    if (_result == null)
                        throw new RestException("Erro no serviço de cadastro de usuário.");

                    // Unlike the other two overloads, an Error code raises the server's own
                    // mensagem, so the caller sees whatever reason the server gave.
                    if (_result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException(_result.mensagem);

                    UsuarioAutenticadoDTO _usuario = new UsuarioAutenticadoDTO
                    {
                        NaoEncontrado = (_result.codigo == (int)CodeRestResultEnum.NotFound),
                        usuarioId = _result.usuarioId,
                        funcionalidade = _result.funcionalidades,
                        templates = _result.templates,
                        Mensagem = _result.mensagem
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Authenticates with login and password via POST to "{urlBase}/usuariosistema/login" and
        /// returns the user's id, functionalities, templates and the novaSenha flag.
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> AutenticarUsuario(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , string login
            , string senha
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/login";
                var _method = HttpMethod.Post;
                // Every space is removed from the login before sending, e.g. "123 456 789" becomes
                // "123456789"; a null login throws before any request is made.
                login = login.Replace(" ", "");

                var _body = new
                {
                    login,
                    senha
                };

                using (var _client = new AsyncRestClient<AutenticarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    AutenticarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    if (_result == null)
                        throw new RestException("Erro ao autenticar. Resposta nula.");

                    // NotFound is checked before Error and ends in a wrong-credentials message, so
                    // a returned result always has NaoEncontrado false.
                    if (_result.codigo == (int)CodeRestResultEnum.NotFound)
                        throw new RestException("Credenciais de acesso incorretas, tente novamente.");

                    // By this point the result is known to be non-null, so only an Error code
                    // triggers this generic service failure.
                    if (_result == null || _result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Ocorreu um erro no serviço de autenticação. Favor entrar em contato com o seu provedor.");

                    // novaSenha is copied from the response, so the caller can act on it after a
                    // successful login.
                    UsuarioAutenticadoDTO _usuario = new UsuarioAutenticadoDTO
                    {
                        NaoEncontrado = (_result.codigo == (int)CodeRestResultEnum.NotFound),
                        Mensagem = _result.mensagem,
                        novaSenha = _result.novaSenha,
                        usuarioId = _result.usuarioId,
                        funcionalidade = _result.funcionalidade,
                        templates = _result.templates
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs in with a token from a social network via POST to
        /// "{urlBase}/usuariosistema/loginsocial".
        /// </summary>
        public async Task<UsuarioAutenticadoDTO> AutenticarUsuarioSocial(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , RedeSocialEnum redeSocial
            , string token
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/loginsocial";
                var _method = HttpMethod.Post;

                // The network is sent as its Descricao text in upper case, so the server's
                // expected names must match that casing.
                var _body = new
                {
                    token,
                    redeSocial = redeSocial.Descricao.ToUpper()
                };

                using (var _client = new AsyncRestClient<AutenticarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    AutenticarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    // A null response and an Error code share one message; NotFound is not thrown
                    // here, so it comes back as NaoEncontrado true, letting the caller tell an
                    // unknown social account apart from a failure.
                    if (_result == null || _result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Erro ao tentar realizar o login via rede social.");

                    UsuarioAutenticadoDTO _usuario = new UsuarioAutenticadoDTO
                    {
                        NaoEncontrado = (_result.codigo == (int)CodeRestResultEnum.NotFound),
                        Mensagem = _result.mensagem,
                        novaSenha = _result.novaSenha,
                        usuarioId = _result.usuarioId,
                        funcionalidade = _result.funcionalidade,
                        templates = _result.templates
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Convenience overload: passing an empty idUsuario makes the main overload build the URL
        /// with only the login filter.
        /// </summary>
        public async Task<UsuarioDTO> ConsultarUsuario(string urlBase
           , PracaSegurancaDTO pracaSeguranca
           , string login
           , bool throwErrors = true
        )
        {
            return await ConsultarUsuario(urlBase, pracaSeguranca, login, "", throwErrors);
        }

        /// <summary>
        /// Looks up a user by login, and optionally by id, with a GET on query parameters;
        /// throwErrors decides whether bad responses raise or yield an empty DTO.
        /// </summary>
        public async Task<UsuarioDTO> ConsultarUsuario(string urlBase
          , PracaSegurancaDTO pracaSeguranca
          , string login
          , string idUsuario
          , bool throwErrors = true
        )
        {
            try
            {
                // An empty idUsuario leaves out the idusuario parameter, e.g. login "ana", id "7"
                // gives "{urlBase}/usuariosistema?login=ana&idusuario=7", while id "" gives
                // "{urlBase}/usuariosistema?login=ana"; a null idUsuario is not equal to "" and
                // takes the second form.
                var _url = idUsuario == "" ? $"{urlBase}/usuariosistema?login={login}" : $"{urlBase}/usuariosistema?login={login}&idusuario={idUsuario}";
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    // A GET has no body, so SendAsync is called without one.
                    ConsultarUsuarioResponseDTO _resultado = await _client.SendAsync(_method, _url);

                    // With throwErrors false none of these checks run, so a null, NotFound or
                    // Error response still produces a UsuarioDTO.
                    if (throwErrors)
                    {
                        if (_resultado == null)
                            throw new RestException(MelnozaRestServices.GenericErrorMessage);

                        if (_resultado.codigo == (int)CodeRestResultEnum.NotFound)
                            throw new RestException(MelnozaRestServices.NotFoundMessage);

                        if (_resultado.codigo == (int)CodeRestResultEnum.Error)
                            throw new RestException("Erro ao tentar acessar o login do serviço de autenticação");
                    }

                    // The null-conditional reads turn a null response into a UsuarioDTO whose
                    // fields are all null, which is what callers get when throwErrors is false and
                    // nothing came back.
                    UsuarioDTO _usuario = new UsuarioDTO
                    {
                        id = _resultado?.id,
                        cpf = _resultado?.cpf,
                        nome = _resultado?.nome,
                        email = _resultado?.email,
                        telefone = _resultado?.telefone,
                        login = _resultado?.login,
                        endereco = _resultado?.endereco
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches the usuId and orgId linked to the given uss value with a GET on
        /// "{urlBase}/usuariosistema/usuByUss/{uss}".
        /// </summary>
        public async Task<UsuByUssDTO> ConsultarUsuPeloUss(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , int uss
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/usuByUss/{uss}";
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<UsuByUssResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    UsuByUssResponseDTO _resultado = await _client.SendAsync(_method, _url);

                    if (_resultado == null)
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);

                    // An empty values list is reported as no linked user; when several entries are
                    // present, only the first is used.
                    if (_resultado.values.Count == 0)
                        throw new RestException("Não foi encontrado usuário de transporte associado à esse login. Contate o suporte para mais informações.");

                    // FirstOrDefault is not null here because the empty case was rejected above.
                    UsuByUssDTO _usuario = new UsuByUssDTO
                    {
                        usuId = _resultado.values.FirstOrDefault().usuId,
                        orgId = _resultado.values.FirstOrDefault().orgId
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up address data for a postal code with a GET on
        /// "{urlBase}/usuariosistema/cep/{cep}"; the cep text goes into the path as given.
        /// </summary>
        public async Task<CepDTO> ConsultarCep(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , string cep
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/cep/{cep}";
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<CepResponse>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    CepResponse _resultado = await _client.SendAsync(_method, _url);

                    // Only a null response is rejected; codigo is not checked, so the street,
                    // district, state and city fields are returned as the server sent them.
                    if (_resultado == null)
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);

                    CepDTO _cep = new CepDTO
                    {
                        bairro = _resultado.bairro,
                        rua = _resultado.rua,
                        uf = _resultado.uf,
                        cidade = _resultado.cidade
                    };

                    return _cep;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates a user's name, phone and address with a PUT to "{urlBase}/usuariosistema",
        /// identifying the user by idUsuario inside the body.
        /// </summary>
        public async Task<AtualizarUsuarioDTO> AtualizarUsuario(string urlBase
            , PracaSegurancaDTO pracaSeguranca
            , string idUsuario
            , string nome
            , string telefone
            , EnderecoDTO endereco
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema";
                var _method = HttpMethod.Put;

                // endereco and its cidade are read directly, so both must be non-null; only the
                // city's id is sent.
                var _body = new
                {
                    id = idUsuario,
                    telefone,
                    nome,
                    endereco = new
                    {
                        logradouro = endereco.logradouro,
                        numero = endereco.numero,
                        complemento = endereco.complemento,
                        bairro = endereco.bairro,
                        cep = endereco.cep,
                        cidade = new
                        {
                            id = endereco.cidade.id
                        }
                    }
                };

                using (var _client = new AsyncRestClient<AtualizarUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    AtualizarUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    // No code is checked here: codigo and mensagem are returned as received, and
                    // the caller must decide whether the update succeeded.
                    AtualizarUsuarioDTO _retorno = new AtualizarUsuarioDTO
                    {
                        codigo = _result.codigo,
                        mensagem = _result.mensagem
                    };

                    return _retorno;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Starts password recovery with a PUT to "{urlBase}/usuariosistema/senha/recuperar",
        /// sending only the login.
        /// </summary>
        public async Task<EsqueciSenhaDTO> EsqueciSenha(string urlBase
          , PracaSegurancaDTO pracaSeguranca
          , string login
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/senha/recuperar";
                var _method = HttpMethod.Put;

                // Spaces are stripped from the login just as in AutenticarUsuario, so both calls
                // identify the same user from the same input.
                var _body = new
                {
                    login = login.Replace(" ", "")
                };

                using (var _client = new AsyncRestClient<EsqueciSenhaResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    EsqueciSenhaResponseDTO _resultado = await _client.SendAsync(_method, _url, _body);

                    if (_resultado == null)
                        throw new RestException("Não foi possível obter resposta ao tentar recuperar a senha.");

                    // NotFound throws, but an Error code does not; it is returned with Sucesso
                    // false.
                    if (_resultado.codigo == (int)CodeRestResultEnum.NotFound)
                        throw new RestException(MelnozaRestServices.NotFoundMessage);

                    // Because NotFound has already thrown, Sucesso is false only for the Error
                    // code, e.g. an Error response returns Sucesso false with the server's
                    // mensagem, and any other code returns true.
                    EsqueciSenhaDTO _esqueci = new EsqueciSenhaDTO
                    {
                        Sucesso = (_resultado.codigo != (int)CodeRestResultEnum.NotFound && _resultado.codigo != (int)CodeRestResultEnum.Error),
                        Mensagem = _resultado.mensagem
                    };

                    return _esqueci;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Completes a password change with a PUT to "{urlBase}/usuariosistema/senha/alterar",
        /// sending the login, the access code and the new password.
        /// </summary>
        public async Task<EsqueciSenhaDTO> AlterarSenha(string urlBase
          , PracaSegurancaDTO pracaSeguranca
          , string login
          , string codigoAcesso
          , string novaSenha
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/senha/alterar";
                var _method = HttpMethod.Put;

                // Unlike EsqueciSenha, the login is sent without removing spaces.
                var _body = new
                {
                    login,
                    codigoAcesso,
                    novaSenha
                };

                using (var _client = new AsyncRestClient<EsqueciSenhaResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    EsqueciSenhaResponseDTO _resultado = await _client.SendAsync(_method, _url, _body);

                    if (_resultado == null)
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);

                    // Both NotFound and Error throw, so only other codes reach the mapping below.
                    if (_resultado.codigo == (int)CodeRestResultEnum.NotFound)
                        throw new RestException(MelnozaRestServices.NotFoundMessage);

                    if (_resultado.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Ocorreu um erro no serviço de autenticação ao tentar alterar a senha.");

                    // Sucesso comes from the response's _success field and is not derived from
                    // codigo; Codigo is also passed back so the caller can tell results apart.
                    EsqueciSenhaDTO _esqueci = new EsqueciSenhaDTO
                    {
                        Sucesso = _resultado._success,
                        Codigo = _resultado.codigo,
                        Mensagem = _resultado.mensagem
                    };

                    return _esqueci;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the administrator e-mail setting with a GET on
        /// "{urlBase}/usuariosistema/emailAdmin" and returns the first entry's id, name and value.
        /// </summary>
        public async Task<EmailAdmDTO> ConsultarEmailAdm(string urlBase
            , PracaSegurancaDTO pracaSeguranca
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/emailAdmin";
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarEmailResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    ConsultarEmailResponseDTO _resultado = await _client.SendAsync(_method, _url);

                    if (_resultado == null)
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);

                    // An empty list throws the NotFound message; any entries after the first are
                    // ignored.
                    if (_resultado.values.Count == 0)
                        throw new RestException(MelnozaRestServices.NotFoundMessage);

                    EmailAdmDTO _email = new EmailAdmDTO
                    {
                        id = _resultado.values.FirstOrDefault().id,
                        nomeParam = _resultado.values.FirstOrDefault().nomeParam,
                        valorParam = _resultado.values.FirstOrDefault().valorParam
                    };

                    return _email;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only reads the site info setting with a GET on "{urlBase}/usuariosistema/site/info" and
        /// returns the first entry, including indAtivo; it does not change anything on the server.
        /// </summary>
        public async Task<ConsultarSiteDTO> HabilitarPopUpSite(string urlBase
            , PracaSegurancaDTO pracaSeguranca
        )
        {
            try
            {
                var _url = $"{urlBase}/usuariosistema/site/info";
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<ConsultarSiteResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    ConsultarSiteResponseDTO _resultado = await _client.SendAsync(_method, _url);

                    if (_resultado == null)
                        throw new RestException(MelnozaRestServices.GenericErrorMessage);

                    // An empty values list throws; otherwise the first entry is used, and the
                    // repeated FirstOrDefault calls all return that same element.
                    if (_resultado.values.Count == 0)
                        throw new RestException(MelnozaRestServices.NotFoundMessage);

                    ConsultarSiteDTO _popUpSite = new ConsultarSiteDTO
                    {
                        id = _resultado.values.FirstOrDefault().id,
                        nomeParam = _resultado.values.FirstOrDefault().nomeParam,
                        valorParam = _resultado.values.FirstOrDefault().valorParam,
                        indAtivo = _resultado.values.FirstOrDefault().indAtivo
                    };

                    return _popUpSite;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a system user with an HTTP DELETE that carries a JSON body with the user id,
        /// e-mail and password; the base address parameter is named host here.
        /// </summary>
        public async Task<ExcluirUsuarioDTO> ExcluirUsuarioSistema(string host
            , PracaSegurancaDTO pracaSeguranca
            , string usuarioSistema
            , string email
            , string senha
        )
        {
            try
            {
                var _url = $"{host}/usuariosistema";
                var _method = HttpMethod.Delete;

                var _body = new
                {
                    usuarioSistema = long.Parse(usuarioSistema),
                    email = email,
                    senha = senha
                };

                using (var _client = new AsyncRestClient<ExcluirUsuarioResponseDTO>())
                {
                    _client.InitializeHttpClientBasicAuth(pracaSeguranca.Authorization);

                    ExcluirUsuarioResponseDTO _result = await _client.SendAsync(_method, _url, _body);

                    if (_result == null)
                        throw new RestException("Erro ao autenticar. Resposta nula.");

                    // NotFound is reported as wrong credentials, so the server rejecting the
                    // e-mail or password shows up as this message.
                    if (_result.codigo == (int)CodeRestResultEnum.NotFound)
                        throw new RestException("Credenciais de acesso incorretas, tente novamente.");

                    if (_result == null || _result.codigo == (int)CodeRestResultEnum.Error)
                        throw new RestException("Ocorreu um erro no serviço de autenticação. Favor entrar em contato com o seu provedor.");

                    // Only codes other than NotFound and Error reach here; codigo and mensagem are
                    // returned for the caller to present.
                    ExcluirUsuarioDTO _usuario = new ExcluirUsuarioDTO
                    {
                        mensagem = _result.mensagem,
                        codigo = _result.codigo
                    };

                    return _usuario;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
