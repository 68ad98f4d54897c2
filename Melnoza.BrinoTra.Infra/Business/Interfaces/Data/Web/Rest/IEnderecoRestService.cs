/*
 * Lookups for EstadoDTO and CidadeDTO collections, each taking urlBase and the PracaSegurancaDTO
 * credentials.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IEnderecoRestService
    {
        Task<ICollection<EstadoDTO>> ConsultarEstados(string urlBase, PracaSegurancaDTO pracaSeguranca);

        Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId);

        /// <summary>
        /// This overload adds a string cidadeId beside the int estadoId, and it returns the same
        /// CidadeDTO collection type.
        /// </summary>
        Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId, string cidadeId);
    }
}
