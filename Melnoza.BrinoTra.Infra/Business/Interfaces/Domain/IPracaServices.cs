/*
 * Declares praca lookups: listing all pracas or fetching one by id. Each call is identified by a
 * pin and a device id instead of a PracaSegurancaDTO.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IPracaServices
    {
        Task<IEnumerable<PracaDTO>> ListarPracas(string urlBase, string pin, string deviceId);

        Task<PracaDTO> BuscarPraca(string urlBase, string pin, string deviceId, int pracaId);
    }
}
