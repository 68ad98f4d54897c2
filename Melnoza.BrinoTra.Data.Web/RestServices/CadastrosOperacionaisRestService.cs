using Melnoza.BrinoTra.Data.Web.Cas;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System;
using System.Collections.Generic;
using System.Web;

namespace Melnoza.BrinoTra.Data.Web.RestServices
{
    /// <summary>
    /// Credentials and URLs are passed on every call; this class adds no fields of its own.
    /// </summary>
    public class CadastrosOperacionaisRestService : MelnozaCasRestService, ICadastrosOperacionaisRestService
    {
        public CadastrosOperacionaisRestService() { }

        public async System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Infra.Business.Entities.ParametrosDTO>> ObterParametros(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String baseServiceUrl)
        {
            try
            {
                ParametrosResponseDTO response =  await this.GetServiceGetAsync<ParametrosResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/parametros");

                // The RestException thrown here is caught below and rethrown as the same object.
                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }
                
                return response.values;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Infra.Business.Entities.ViagemDTO>> ObterViagens(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String baseServiceUrl, Int32 linhaId, String dataInicio, String dataFim, Int32 tipoBilhete)
        {
            try
            {
                // With dataFim Y the query text for linhaId 5, dataInicio X and tipoBilhete 2 is
                // linhaId=5&dataInicio=X&dataFim=Y&tipoBilhete=2. With a blank dataFim, that key
                // is left out.
                String urlParam1 =(!String.IsNullOrEmpty(dataFim) && !String.IsNullOrWhiteSpace(dataFim) ?  "&dataFim=" + dataFim : String.Empty);

                // The values are inserted without URL encoding, so reserved characters in
                // dataInicio or dataFim reach the query as written.
                ViagemResponseDTO response = await this.GetServiceGetAsync<ViagemResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/viagem", String.Format("linhaId={0}&dataInicio={1}{2}&tipoBilhete={3}", linhaId, dataInicio, urlParam1,tipoBilhete));

                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                return response.values;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Infra.Business.Entities.MarcaVeiculoDTO>> ObterMarcasVeiculos(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String baseServiceUrl)
        {
            try
            {
                ConsultarMarcaVeiculoResponseDTO response = await this.GetServiceGetAsync<ConsultarMarcaVeiculoResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/marcaVeiculos");

                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                return response.values;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Infra.Business.Entities.ModeloVeiculoDTO>> ObterModelosVeiculo(String casUsername, String casPassword, String casUrl, Int32 casDatabase, String baseServiceUrl, Int32 marcaId)
        {
            try
            {
                // Query text is marcaVeiculo.id=N, e.g. marcaId 7 gives marcaVeiculo.id=7.
                ConsultarModeloVeiculoResponseDTO response = await this.GetServiceGetAsync<ConsultarModeloVeiculoResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/modeloVeiculos", String.Format("marcaVeiculo.id={0}",marcaId));

                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                return response.values;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
               
        public async System.Threading.Tasks.Task<ICollection<TarifaBarcasDTO>> ObterTarifasBarcas(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int linhaId, int tipoCartaoId, DateTime dataHora)
        {
            try
            {
                // The T and Z are literal text, and dataHora is formatted as given with no
                // conversion to UTC. UrlEncode turns ':' into %3a and ToUpper makes it %3A, so
                // 12:30 becomes 12%3A30.
                String newDate = HttpUtility.UrlEncode(dataHora.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"), System.Text.Encoding.UTF8).ToUpper();

                // dataHora is already encoded; linhaId and tipoCartaoId are plain numbers.
                ConsultarTarifaBarcasResponseDTO response = await this.GetServiceGetAsync<ConsultarTarifaBarcasResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/tarifaBarcas", String.Format("linhaId={0}&tipoCartaoId={1}&dataHora={2}", linhaId, tipoCartaoId,newDate));

                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                return response.values;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async System.Threading.Tasks.Task<ProdutoBarcasDTO> ObterProduto(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, long produtoBarcas)
        {
            try
            {
                // The product id goes into the path, and the query text is empty.
                ConsultarProdutoResponseDTO response = await this.GetServiceGetAsync<ConsultarProdutoResponseDTO>(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl + "api/product/" + produtoBarcas.ToString(), "");

                if (response == null || !response._success)
                {
                    throw new RestException(GenericErrorMessage);
                }

                // This endpoint returns the product fields on the response itself rather than in a
                // values collection, so they are copied one by one.
                return new ProdutoBarcasDTO()
                {
                    description = response.description,
                    productValue = response.productValue,
                    calculoPercentual = response.calculoPercentual,
                    id = response.id,
                    version = response.version,
                    deleted = response.deleted,
                    created = response.created,
                    updated = response.updated
                };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
