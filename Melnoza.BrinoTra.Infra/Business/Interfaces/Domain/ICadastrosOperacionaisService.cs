/*
 * Declares lookups of operational registry data: parameters, trips for a line and date range,
 * vehicle makes and models, TarifaBarcasDTO fares and products. Each call is keyed by a
 * ParametrosCasDTO rather than the URL-plus-PracaSegurancaDTO pair used elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface ICadastrosOperacionaisService
    {
        Task<IEnumerable<ParametrosDTO>> ObterParametros(ParametrosCasDTO parametrosCas);

        /// <summary>
        /// The date range is passed as strings here, while ObterTarifasBarcas takes a DateTime.
        /// </summary>
        Task<ICollection<ViagemDTO>> ObterViagens(ParametrosCasDTO parametrosCas, int linhaId, string dataInicio, string dataFim, TipoBilheteEnum tipoBilhete);

        Task<ICollection<MarcaVeiculoDTO>> ObterMarcasVeiculos(ParametrosCasDTO parametrosCas);

        Task<ICollection<ModeloVeiculoDTO>> ObterModelosVeiculo(ParametrosCasDTO parametrosCas, MarcaVeiculoDTO marca);

        Task<ICollection<TarifaBarcasDTO>> ObterTarifasBarcas(ParametrosCasDTO parametrosCas, int linhaId, int tipoCartaoId, DateTime dataHora);

        Task<ProdutoBarcasDTO> ObterProduto(ParametrosCasDTO parametrosCas, ProdutoBarcasEnum produtoBarcas);
    }
}
