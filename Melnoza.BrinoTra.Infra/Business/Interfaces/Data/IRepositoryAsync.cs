/*
 * Async repository base that the DB repository interfaces extend for their entity types.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data
{
    public interface IRepositoryAsync<TEntity> where TEntity : class
    {
        Task<IEnumerable<TEntity>> FindAllAsync();

        /// <summary>
        /// The predicate is a compiled Func, not an expression, so an implementation can only call
        /// it entity by entity and cannot translate it into a query.
        /// </summary>
        Task<IEnumerable<TEntity>> FindAsync(Func<TEntity, bool> predicate);

        Task InsertAsync(TEntity entity);

        Task UpdateAsync(TEntity entity);

        Task DeleteAsync(TEntity entity);
    }
}
