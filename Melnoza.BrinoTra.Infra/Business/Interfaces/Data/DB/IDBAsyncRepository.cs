/*
 * Async repository contract whose FindAsync takes an expression tree instead of IRepositoryAsync's
 * Func, so an implementation can inspect the predicate; it has no FindAllAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB
{
    public interface IDBAsyncRepository<TEntity> where TEntity : class
    {
        Task InsertAsync(TEntity entity);

        Task UpdateAsync(TEntity entity);

        Task DeleteAsync(TEntity entity);

        Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate);
    }
}
