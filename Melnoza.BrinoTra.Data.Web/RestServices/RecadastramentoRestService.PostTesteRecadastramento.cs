/*
 * Posts a fixed JSON body to the "/recadastramentos" route under the given base URL through the
 * inherited GetServicePostAsync, which receives the CAS username, password, URL and database
 * number, and returns the string form of the response only when it reports success.
 */
using System;
using Melnoza.BrinoTra.Data.Web.Cas;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    public partial class RecadastramentoRestService : MelnozaCasRestService, IRecadastramentoRestService
    {
        public async Task<string> PostTesteRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl)
        {
            try
            {
                string parameters = "{\"idUsuario\": 346829,\"numeroSerieCartao\": \"554336274\",\"idPeriodo\": 31,\"idOrganizacao\": 20710,\"imagemSelf\": \"SELFIE_IMAGE_BASE64_PLACEHOLDER\",\"idAgendamentoRecadastramento\": 18,\"documentosRecadastramento\": [{\"documentTypeId\": 1,\"imagem\": \"DOCUMENT_IMAGE_BASE64_PLACEHOLDER\"}]}";
                RecDocumentoResponse response = await GetServicePostAsync<RecDocumentoResponse>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl.Trim().TrimEnd('/') + "/recadastramentos", parameters);

                // A null response or one with _success false becomes a RestException carrying
                // GenericErrorMessage.
                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                return response.ToString();
            }
            catch (Exception e)
            {
                // This catch also receives the RestException thrown above and rethrows it.
                throw e;
            }
        }
    }
}
