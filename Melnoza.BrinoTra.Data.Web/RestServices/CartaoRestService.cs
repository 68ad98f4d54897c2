/*
 * Wraps the card endpoints of a remote REST API. It reads a user's cards, looks up a card by
 * serial number, lists cards by CPF, and adds or removes a card for a user. Every method builds
 * its URL from the caller's urlBase and opens a new AsyncRestClient typed to that endpoint's
 * response shape. It authenticates the client with the AuthToken from pracaSeguranca and sends the
 * Headers inherited from MelnozaRestServices. The reply's Codigo is then mapped either to returned
 * data or to a RestException with a user-facing message, and a null reply always becomes
 * GenericErrorMessage.
 */
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    /// <summary>
    /// Keeps no state between calls. The inherited BaseUrl is not read here, because every method
    /// takes urlBase as a parameter.
    /// </summary>
    public class CartaoRestService : MelnozaRestServices, ICartaoRestService
    {
        #region Métodos Assincronos
        /// <summary>
        /// Reads the cards linked to a system user, optionally narrowed to one serial number.
        /// Cartoes is returned only for Codigo 200, 201 or 202. A 400 throws with the server's
        /// first error description when there is one, and any other code throws
        /// GenericErrorMessage.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao = "")
        {
            try
            {
                // Null or empty pieces concatenate as empty text. With urlBase "base", usuarioId
                // "7" and the default numeroSerieCartao, the path is
                // "base/usuariosistema/7/cartao/", ending in a slash.
                string endpoint = urlBase + "/usuariosistema/" + usuarioId + "/cartao/" + numeroSerieCartao;
                var method = HttpMethod.Get;
                // A fresh client is made for each call and disposed when the using block ends,
                // including when a RestException is thrown inside it.
                using (var _client = new AsyncRestClient<ConsultarCartoesResponseDTO>())
                {
                    // Must run before SendAsync so the token is on the client. A null
                    // pracaSeguranca throws here, inside the try.
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, Headers);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == 400)
                        {
                            // A null errors list, an empty list and a null first entry all fall
                            // back to GenericErrorMessage.
                            throw new RestException(result.errors?.FirstOrDefault()?.description ?? GenericErrorMessage);
                        }
                        else if (result.Codigo.Equals(200) || result.Codigo.Equals(201) || result.Codigo.Equals(202))
                        {
                            return result.Cartoes;
                        }
                        else
                        {
                            throw new RestException(GenericErrorMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Lists cards for a CPF. Unlike ConsultarCartoes, only Codigo 400 maps to an error, and it
        /// always uses GenericErrorMessage rather than the server's description. Every other code
        /// reaches the return of Cartoes.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string cpf = "")
        {
            try
            {
                // The path depends only on cpf. With the default empty cpf it ends in "/cpf/".
                string endpoint = urlBase + "/usuariosistema/transp/cpf/" + cpf;
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarCartoesCpfResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, Headers);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == 400)
                        {
                            throw new RestException(GenericErrorMessage);
                        }
                    }
                    return result.Cartoes;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Looks up a card by serial number alone, with no user in the path. It reuses
        /// ConsultarCartoesResponseDTO and the same Codigo mapping as ConsultarCartoes.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultaCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string numeroSerieCartao = "")
        {
            try
            {
                string endpoint = urlBase + "/usuariocartao/" + numeroSerieCartao;
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarCartoesResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, Headers);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == 400)
                        {
                            throw new RestException(result.errors?.FirstOrDefault()?.description ?? GenericErrorMessage);
                        }
                        else if (result.Codigo.Equals(200) || result.Codigo.Equals(201) || result.Codigo.Equals(202))
                        {
                            return result.Cartoes;
                        }
                        else
                        {
                            throw new RestException(GenericErrorMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Links a card to a user with a POST. Any Codigo other than the NotFound and Error enum
        /// values counts as success, and the reply's Mensagem is passed back with Sucesso true.
        /// Failures surface only as exceptions, so the returned Sucesso is never false.
        /// </summary>
        public async Task<AdicionarRemoverCartaoDTO> AdicionarCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao)
        {
            try
            {
                string endpoint = urlBase + "/usuariosistema/cartao";
                var method = HttpMethod.Post;
                var requestParameters = new { usuarioId = usuarioId, numeroSerieCartao = numeroSerieCartao };
                using (var _client = new AsyncRestClient<AdicionarCartaoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, requestParameters, Headers, false);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == (int)CodeRestResultEnum.NotFound)
                        {
                            throw new RestException(NotFoundMessage);
                        }
                        else if (result.Codigo == (int)CodeRestResultEnum.Error)
                        {
                            // For the Error code the server's own Mensagem is shown, whereas
                            // RemoverCartao replaces it with GenericErrorMessage.
                            throw new RestException(result.Mensagem);
                        }

                        var adicionarCartaoResult = new AdicionarRemoverCartaoDTO()
                        {
                            Sucesso = true,
                            Mensagem = result.Mensagem
                        };
                        return adicionarCartaoResult;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Unlinks a card from a user with a DELETE on the same path shape that ConsultarCartoes
        /// reads from. It reuses AdicionarCartaoResponseDTO and the same NotFound and Error checks
        /// as AdicionarCartao.
        /// </summary>
        public async Task<AdicionarRemoverCartaoDTO> RemoverCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao)
        {
            try
            {
                string endpoint = urlBase + "/usuariosistema/" + usuarioId + "/cartao/" + numeroSerieCartao;
                var method = HttpMethod.Delete;
                using (var _client = new AsyncRestClient<AdicionarCartaoResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, Headers);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == (int)CodeRestResultEnum.NotFound)
                        {
                            throw new RestException(NotFoundMessage);
                        }
                        else if (result.Codigo == (int)CodeRestResultEnum.Error)
                        {
                            throw new RestException(GenericErrorMessage);
                        }

                        var adicionarCartaoResult = new AdicionarRemoverCartaoDTO()
                        {
                            Sucesso = true,
                            Mensagem = result.Mensagem
                        };
                        return adicionarCartaoResult;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sends the same call as ConsultarCartoesCpf with the same 400-only error mapping, but
        /// adds a status filter to the query.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarTodosCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string cpf = "")
        {
            try
            {
                // statusCard is repeated to send the three values 1, 2 and 5 in one query. With
                // urlBase "base" and cpf "123", the URL is
                // "base/usuariosistema/transp/cpf/123?statusCard=1&statusCard=2&statusCard=5".
                string endpoint = urlBase + "/usuariosistema/transp/cpf/" + cpf + "?statusCard=1&statusCard=2&statusCard=5";
                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarCartoesCpfResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var result = await _client.SendAsync(method, endpoint, Headers);
                    if (result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }
                    else
                    {
                        if (result.Codigo == 400)
                        {
                            throw new RestException(GenericErrorMessage);
                        }
                    }
                    return result.Cartoes;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion
    }
}
