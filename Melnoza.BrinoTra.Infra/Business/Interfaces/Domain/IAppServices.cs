/*
 * Declares access to the app cache: reading the cached AppCacheDTO, and saving the chosen praca
 * id, the login, or a social id and token.
 */
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IAppServices
    {
        Task<AppCacheDTO> GetAppCache();

        Task SalvarPracaAppCache(int pracaId);

        Task SalvarLoginAppCache(string login);

        Task SalvarLoginSocialAppCache(string socialId, string socialToken);
    }
}
