/*
 * Lookup calls against an operational registry service. Each of the six methods takes the same
 * five leading values: username, password, URL, integer database and base service URL. The
 * method-specific filters follow those five values, and each call returns a task of DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface ICadastrosOperacionaisRestService
    {
        Task<ICollection<ParametrosDTO>> ObterParametros(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        /// <summary>
        /// dataInicio and dataFim are strings, so the signature does not fix or check their date
        /// format.
        /// </summary>
        Task<ICollection<ViagemDTO>> ObterViagens(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int linhaId, string dataInicio, string dataFim, int tipoBilhete);

        Task<ICollection<MarcaVeiculoDTO>> ObterMarcasVeiculos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        Task<ICollection<ModeloVeiculoDTO>> ObterModelosVeiculo(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int marcaId);

        /// <summary>
        /// Here the point in time is a DateTime, unlike the string date range that ObterViagens
        /// takes.
        /// </summary>
        Task<ICollection<TarifaBarcasDTO>> ObterTarifasBarcas(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int linhaId, int tipoCartaoId, DateTime dataHora);

        /// <summary>
        /// The product id is passed as a long, even though ProdutoBarcasDTO.id comes back as a
        /// string.
        /// </summary>
        Task<ProdutoBarcasDTO> ObterProduto(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, long produtoBarcas);
    }
}
