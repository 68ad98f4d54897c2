/*
 * Synchronous counterpart of IDBAsyncRepository, with insert, update, delete and an
 * expression-based Find, and no FindAll.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data
{
    public interface IRepository<TEntity> where TEntity : class
    {
        void Insert(TEntity entity);

        void Update(TEntity entity);

        void Delete(TEntity entity);

        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate);
    }
}
