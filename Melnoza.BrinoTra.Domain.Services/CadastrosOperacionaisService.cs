/*
 * Passes read requests for the types ParametrosDTO, ViagemDTO, MarcaVeiculoDTO, ModeloVeiculoDTO,
 * TarifaBarcasDTO and ProdutoBarcasDTO straight through to a REST service. On each call it unpacks
 * a ParametrosCasDTO into five connection values: username, password, URL, database and the
 * CadastrosOperacionais URL. It holds no state besides the injected REST client and does no
 * caching, filtering or mapping, so callers get exactly what the REST layer returns. Enum-like
 * arguments travel as their Code and a vehicle make travels as its id. Exceptions from the REST
 * layer pass back to the caller.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class CadastrosOperacionaisService : DisposableObject, ICadastrosOperacionaisService
    {
        /// <summary>
        /// The only dependency, and every operation delegates to it.
        /// </summary>
        protected ICadastrosOperacionaisRestService _cadastrosOperacionaisRestService;

        public CadastrosOperacionaisService(ICadastrosOperacionaisRestService cadastrosOperacionaisRestService)
        {
            _cadastrosOperacionaisRestService = cadastrosOperacionaisRestService;
        }


        #region Métodos ICadastrosOperacionaisService
        /// <summary>
        /// A null parametrosCas throws NullReferenceException before any request is sent. The
        /// exception is caught and rethrown like a REST failure.
        /// </summary>
        public async Task<IEnumerable<ParametrosDTO>> ObterParametros(ParametrosCasDTO parametrosCas)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterParametros(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        /// <summary>
        /// dataInicio and dataFim are forwarded as raw strings without parsing, so their format
        /// must match what the REST service expects. Passing a null tipoBilhete throws when its
        /// Code is read.
        /// </summary>
        public async Task<ICollection<ViagemDTO>> ObterViagens(ParametrosCasDTO parametrosCas, int linhaId, string dataInicio,
                                                         string dataFim, TipoBilheteEnum tipoBilhete)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterViagens(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl,
                    linhaId, dataInicio, dataFim, tipoBilhete.Code);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        /// <summary>
        /// Takes only the connection values and no filter arguments.
        /// </summary>
        public async Task<ICollection<MarcaVeiculoDTO>> ObterMarcasVeiculos(ParametrosCasDTO parametrosCas)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterMarcasVeiculos(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        /// <summary>
        /// Only marca.id reaches the REST call, so the other fields of marca do not affect the
        /// result. A null marca throws before any request is sent.
        /// </summary>
        public async Task<ICollection<ModeloVeiculoDTO>> ObterModelosVeiculo(ParametrosCasDTO parametrosCas, MarcaVeiculoDTO marca)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterModelosVeiculo(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl, marca.id);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        /// <summary>
        /// dataHora goes through as a DateTime, and any conversion to text or time zones is left to
        /// the REST layer.
        /// </summary>
        public async Task<ICollection<TarifaBarcasDTO>> ObterTarifasBarcas(ParametrosCasDTO parametrosCas, int linhaId, int tipoCartaoId, DateTime dataHora)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterTarifasBarcas(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl, linhaId, tipoCartaoId, dataHora);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        /// <summary>
        /// Sends produtoBarcas.Code rather than the object itself, so a null produtoBarcas throws
        /// before the request is made.
        /// </summary>
        public async Task<ProdutoBarcasDTO> ObterProduto(ParametrosCasDTO parametrosCas, ProdutoBarcasEnum produtoBarcas)
        {
            try
            {
                return await _cadastrosOperacionaisRestService.ObterProduto(parametrosCas.CasUsername, parametrosCas.CasPassword,
                    parametrosCas.CasUrl, parametrosCas.CasDatabase, parametrosCas.CasCadastrosOperacionaisUrl, produtoBarcas.Code);
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }
        #endregion
    }
}
