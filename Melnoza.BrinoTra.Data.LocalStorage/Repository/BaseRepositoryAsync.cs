/*
 * Abstract base for the local-storage repositories. It declares the six async find, insert, update
 * and delete operations of IRepositoryAsync for a reference-type entity and inherits disposal from
 * DisposableObject, leaving all storage details to the subclasses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;


namespace Melnoza.BrinoTra.Data.LocalStorage.Repository
{
    public abstract class BaseRepositoryAsync<TEntity> :
                          DisposableObject,
                          IRepositoryAsync<TEntity>
                          where TEntity : class
    {

        public abstract Task<IEnumerable<TEntity>> FindAllAsync();

        public abstract Task<IEnumerable<TEntity>> FindAsync(Func<TEntity, bool> predicate);

        public abstract Task InsertAsync(TEntity entity);

        public abstract Task UpdateAsync(TEntity entity);

        public abstract Task DeleteAsync(TEntity entity);

        public abstract Task DeleteAllAsync();
    }
}
