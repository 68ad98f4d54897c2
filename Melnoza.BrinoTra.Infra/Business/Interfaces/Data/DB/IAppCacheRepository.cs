/*
 * Adds no members; it only fixes IRepositoryAsync to AppCacheDTO entities.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB
{
    public interface IAppCacheRepository : IRepositoryAsync<AppCacheDTO>
    {
    }
}
