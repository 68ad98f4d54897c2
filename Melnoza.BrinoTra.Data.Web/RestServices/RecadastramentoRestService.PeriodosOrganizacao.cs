/*
 * Both methods send an HTTP GET to the mobile variant of the re-registration service,
 * authenticating with basic credentials and reusing the class's shared Headers. Each builds the
 * URL the same way, disposes its client once the call finishes, and turns a null or unsuccessful
 * response into a RestException carrying GenericErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.Web.Cas;
using Melnoza.BrinoTra.Data.Web.RestClient;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Net.Http;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public partial class RecadastramentoRestService : MelnozaCasRestService, IRecadastramentoRestService
    {
        /// <summary>
        /// Returns the response's values collection as is, so the caller gets every period the
        /// service lists for the given card type.
        /// </summary>
        public async Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosPorTipoCartao(
            string casUsername,
            string casPassword,
            string casUrl,
            int casDatabase,
            string baseServiceUrl,
            string tipoCartao)

        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");
                // Trimming trailing slashes first keeps exactly one slash before the path, and
                // tipoCartao is appended to the query string as given.
                var requestapi = baseServiceUrl.Trim().TrimEnd('/') + "/periodos/tipoCartao/?tipId=" + tipoCartao;

                var method = HttpMethod.Get;
                // The type argument picks the DTO the response body is read into, and the using
                // block disposes the client after each call.
                using (var _client = new AsyncRestClient<ObterParametrosAppResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var response = await _client.SendAsync(method, requestapi, this.Headers);
                    // A missing response and one flagged unsuccessful both surface as the same
                    // generic error.
                    if (response == null || !response._success)
                        throw new RestException(GenericErrorMessage);
                    return response.values;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<OrganizacaoDTO> obterOrganizacaoPorId(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idOrganizacao)
        {
            try
            {
                baseServiceUrl = baseServiceUrl.Replace("recadastramento", "recadastramento-mobile");
                // For example, idOrganizacao 7 yields ".../recadastramento-mobile/organizacoes/7".
                var urlParams = baseServiceUrl.Trim().TrimEnd('/') + String.Format("/organizacoes/{0}", idOrganizacao);

                var method = HttpMethod.Get;
                using (var _client = new AsyncRestClient<OrganizacoesResponseDTO>())
                {
                    _client.InitializeHttpClientwithAuthBasic(casUsername, casPassword);
                    var response = await _client.SendAsync(method, urlParams, this.Headers);
                    if (response == null || !response._success)
                        throw new RestException(GenericErrorMessage);
                    // Only the first organization is returned, and the result is null when values
                    // is null or empty.
                    return response.values?.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
