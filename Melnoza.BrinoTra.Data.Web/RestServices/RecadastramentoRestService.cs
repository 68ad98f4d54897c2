/*
 * Wraps re-registration REST endpoints as async methods that each build a URL, open a fresh
 * AsyncRestClient typed to the expected reply, send one request, and turn the reply into a DTO or
 * a RestException. The first region uses HTTP Basic credentials and rewrites the base URL from
 * recadastramento to recadastramento-mobile before appending a path. The second region
 * authenticates with a praça's token and appends to its base URL unchanged. Every request sends
 * the instance's shared Headers dictionary. Most methods check the reply for null and for its
 * _success flag, but one substitutes a new reply instead of throwing, and another treats one error
 * key as success.
 */
using Melnoza.BrinoTra.Data.Web.Cas;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Collections.Generic;
using System.Linq;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.Web.RestClient;
using System;
using System.Net.Http;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public partial class RecadastramentoRestService : MelnozaCasRestService, IRecadastramentoRestService
    {
        /// <summary>
        /// Shared by every request this instance sends, because the same dictionary goes to each
        /// SendAsync call. An entry added once is therefore sent on all later calls of any method
        /// here. It starts empty.
        /// </summary>
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public RecadastramentoRestService() { }

        #region Recadastramento Estudantil

        /// <summary>
        /// Asks the mobile service for the block history of a card number, which is placed in the
        /// path unencoded.
        /// </summary>
        public async Task<ICollection<CardHistoryDTO>> getHistoricoDeBloqueio(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string numeroCartao)
        {
            try
            {

                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");
                string URL = baseServiceUrl.Trim().TrimEnd('/') + $"/recadastramentos/verificar-bloqueio/{numeroCartao}";
                var _method = HttpMethod.Get;
                // A new client is created for each call, typed to the reply wrapper it parses. The
                // using block disposes it when the block ends, including when the await throws.
                using (var _client = new AsyncRestClient<CardHistoryResponseDTO>())
                {
                    // Basic credentials are set on the fresh client before the request goes out,
                    // so no authentication carries over between calls.
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    // Unlike the other methods, a null or unsuccessful reply is replaced rather
                    // than reported. The caller gets the values of a newly constructed
                    // CardHistoryResponseDTO, whatever that type holds by default, instead of an
                    // exception.
                    if (_result == null || !_result._success)
                    {
                        _result = new CardHistoryResponseDTO();
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                // Rethrows whatever was caught, so callers see the same exception type,
                // RestException included. Every method here ends this way.
                throw ex;
            }
        }

        /// <summary>
        /// Reads the re-registration periods for a user. idUsuario is appended to the query string
        /// as given, without encoding.
        /// </summary>
        public async Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario)
        {
            try
            {

                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/periodos?usuario=" + idUsuario;
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ObterParametrosAppResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    // A null reply or a false _success ends in a RestException with the base
                    // class's generic message. The reply's own error details are not read here.
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists a user's re-registrations for one card. Both values go into the query string:
        /// usuario 42 and carId 7 give /recadastramentos/recad?usuario=42&amp;cartao=7.
        /// </summary>
        public async Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, int carId)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + $"/recadastramentos/recad?usuario={idUsuario}&cartao={carId}";
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<GetRecadastramentosResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches registration data for a user within an organization and copies the reply into a
        /// new DTO.
        /// </summary>
        public async Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, string organizacaoId)
        {
            try
            {

                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");
                // Both ids become path segments: idUsuario 12 and organizacaoId 3 give
                // /dadoscadastrais/12/3.
                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/dadoscadastrais/" + idUsuario + "/" + organizacaoId;
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<DadosUsuarioRecEstudResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    // Fields are copied one by one, so a field added to the reply type reaches
                    // callers only after it is listed here. numero is the only one passed through
                    // ToString.
                    return new DadosUsuarioRecEstudDTO()
                    {
                        id = _result.id,
                        bairro = _result.bairro,
                        cep = _result.cep,
                        complemento = _result.complemento,
                        cidade = _result.cidade,
                        estado = _result.estado,
                        logradouro = _result.logradouro,
                        nome = _result.nome,
                        numero = _result.numero.ToString(),
                        telefone = _result.telefone,
                        nomeMae = _result.nomeMae,
                        birthDate = _result.birthDate,
                        grau = _result.grau,
                        serie = _result.serie
                    };
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up an address by CEP through the mobile service. Only rua and bairro from the
        /// reply are kept.
        /// </summary>
        public async Task<CepDTO> getCep(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string cep)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/ceps/" + cep;
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<CepResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return new CepDTO()
                    {
                        rua = _result.rua,
                        bairro = _result.bairro
                    };
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the whole user DTO as the PUT body and takes the path id from that same DTO, so
        /// usuario must be non-null.
        /// </summary>
        public async Task<bool> putDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, DadosUsuarioRecEstudDTO usuario)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + $"/dadoscadastrais/{usuario.id}";
                HttpMethod _method = HttpMethod.Put;

                // The reply is parsed as CepResponse only for its _success flag. No other field of
                // it is read.
                using (var _client = new AsyncRestClient<CepResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, usuario, Headers, false);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // Always true when reached, because a false flag has already thrown above.
                    // Failure never comes back as false.
                    return _result._success;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Passes 0 as the period, which the other overload turns into an empty query string, so
        /// the request carries no period filter.
        /// </summary>
        public async Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl)
        {
            try
            {
                return await this.ConsultarPostosAtendimento(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl, 0);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idPeriodosRec)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");
                // Only positive ids add a filter. For example, 7 gives
                // /agendamentos?periodoRecadastramento.id=7, while 0 or a negative id gives plain
                // /agendamentos.
                string parametro = idPeriodosRec > 0 ? $"?periodoRecadastramento.id={idPeriodosRec}" : string.Empty;
                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/agendamentos" + parametro;
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<PostoAtendimentoResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads one scheduling entry by id. The reply holds a collection, and only its first
        /// element is returned.
        /// </summary>
        public async Task<AgendamentoRecadastramentoDTO> ConsultarAgendamento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idAgendamento)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + $"/agendamentos/{idAgendamento}";
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<AgendamentoRecadastramentoResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // A missing or empty values collection yields null rather than an exception.
                    // Callers must therefore handle a null result even after a successful reply.
                    if (_result != null && _result.values != null && _result.values.Count > 0)
                        return _result.values.FirstOrDefault();
                    else
                        return null;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Lists organizations. No parameter narrows the request.
        /// </summary>
        public async Task<ICollection<OrganizacaoDTO>> ListarOrganizacoes(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/organizacoes";
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<OrganizacoesResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<RecDocumentoDTO>> ConsultarListaDocumentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idPeriodosRec)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                // The period id is sent as preId only when it is positive. For example, 5 gives
                // /documentType/transporte?preId=5, while 0 drops the parameter.
                string parametro = idPeriodosRec > 0 ? $"?preId={idPeriodosRec}" : string.Empty;
                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/documentType/transporte" + parametro;
                var _method = HttpMethod.Get;

                using (var _client = new AsyncRestClient<RecDocumentoResponse>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result.values;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the re-registration payload, serialized from whatever object is passed. It maps
        /// the saved record's id, photo and documents into the result.
        /// </summary>
        public async Task<RecadastramentoSalvoDTO> SalvarRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, object dados)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");

                string URL = baseServiceUrl.Trim().TrimEnd('/') + "/recadastramentos";
                HttpMethod _method = HttpMethod.Post;
                using (var _client = new AsyncRestClient<SalvarRecadastramentoResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);

                    var _result = await _client.SendAsync(_method, URL, dados, Headers, false);


                    // A null reply is checked separately from the flag, because an unsuccessful
                    // reply is inspected for its error list below.
                    if (_result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }


                    if (!_result._success)
                    {
                        // Only the first error decides the outcome; any later errors are ignored.
                        if (_result.errors?.FirstOrDefault() != null)
                        {
                            // A first error whose sourceKey contains 20101 is treated as success.
                            // The method returns a DTO with id 1 and no photo or documents instead
                            // of throwing.
                            if (_result.errors.FirstOrDefault().sourceKey.Contains("20101"))
                            {
                                return new RecadastramentoSalvoDTO
                                {
                                    id = 1
                                };
                            }

                            // Any other first error becomes the exception message as its raw
                            // sourceKey, so callers see the service's key rather than the generic
                            // text.
                            throw new RestException(_result.errors.FirstOrDefault().sourceKey);
                        }


                        // An unsuccessful reply with no errors, or with a null first error, falls
                        // back to the generic message.
                        throw new RestException(GenericErrorMessage);
                    }

                    // Only these three reply fields reach the caller.
                    return new RecadastramentoSalvoDTO
                    {
                        id = _result.id,
                        fotoRecadastroUsuario = _result.fotoRecadastroUsuario,
                        documentosRecadastramento = _result.documentosRecadastramento
                    };
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Consultas pela praça

        /// <summary>
        /// Lists a user's cards open to re-registration, with the praça's token. The user id goes
        /// into the path unencoded.
        /// </summary>
        public async Task<ICollection<RecadastramentoCartaoDTO>> ListarCartaoesUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario)
        {
            try
            {
                // urlBase is used exactly as passed, with no trimming, slash handling or mobile
                // rewrite as in the region above. A trailing slash on urlBase therefore yields a
                // double slash before recadastramento.
                string URL = urlBase + $"/recadastramento/cartoes/{idUsuario}";
                var _method = HttpMethod.Get;
                // The reply is parsed directly into a list with no success wrapper, so only a null
                // result counts as failure.
                using (var _client = new AsyncRestClient<List<RecadastramentoCartaoDTO>>())
                {
                    // Authenticates with the praça's token instead of Basic credentials.
                    // pracaSeguranca must be non-null, because its AuthToken is read here.
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up an address by CEP, with the praça's token.
        /// </summary>
        public async Task<EnderecoCepDTO> ConsultarEnderecoPorCEP(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep)
        {
            try
            {
                // The CEP goes into the path unencoded, and urlBase is again taken as is.
                string URL = urlBase + $"/recadastramento/ceps/{cep}";
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<EnderecoCepDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    // No success flag is checked here, so any non-null reply is returned as the
                    // address.
                    if (_result == null)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    return _result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the distance between two CEPs, with the praça's token. The distance comes as the
        /// JSON text of the reply's "resposta".
        /// </summary>
        public async Task<ConsultarDistanciaDTO> ConsultarDistanciaEntreEnderecos(string urlBase, PracaSegurancaDTO pracaSeguranca, string postalCodeOrigem, string postalCodeDestino)
        {
            try
            {
                // Both postal codes are placed into the query string unencoded, joined to urlBase
                // without trimming.
                string URL = urlBase + $"/recadastramento/distancia?origem={postalCodeOrigem}&destino={postalCodeDestino}";
                var _method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<ConsultarDistanciaResponseDTO>())
                {
                    _client.InitializeHttpClientwithToken(pracaSeguranca.AuthToken);
                    var _result = await _client.SendAsync(_method, URL, Headers);
                    if (_result == null || !_result._success)
                    {
                        throw new RestException(GenericErrorMessage);
                    }

                    // This is a second parse: the client has already deserialized the wrapper, and
                    // its resposta string is deserialized again with Newtonsoft.Json into the
                    // returned DTO.
                    return JsonConvert.DeserializeObject<ConsultarDistanciaDTO>(_result.resposta);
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
