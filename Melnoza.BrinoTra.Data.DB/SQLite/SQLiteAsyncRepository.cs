/*
 * Persists and queries one entity type over an asynchronous SQLite connection taken from the
 * injected ISQLite context. The constructor gets the connection and then ensures the entity's
 * table exists, so every later call can assume the table is there. Each public method awaits one
 * call on that shared connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Platform.Services;
using SQLite.Net.Async;

namespace Melnoza.BrinoTra.Data.DB.SQLite
{
    public class SQLiteAsyncRepository<TEntity> : IDBAsyncRepository<TEntity> where TEntity : class
    {
        private readonly SQLiteAsyncConnection Database;

        public SQLiteAsyncRepository(ISQLite context)
        {
            Database = context.GetAsyncConnection();

            // This runs after Database is assigned because CreateTable uses it.
            CreateTable();
        }

        protected virtual void CreateTable()
        {
            var taskCreateTable = Database.CreateTableAsync<TEntity>();

            // A constructor cannot await, so Wait blocks until the table exists, and a failure
            // surfaces here as an AggregateException.
            taskCreateTable.Wait();
        }

        public virtual async Task InsertAsync(TEntity entity)
        {
            await Database.InsertAsync(entity);
        }

        public virtual async Task UpdateAsync(TEntity entity)
        {
            await Database.UpdateAsync(entity);
        }

        public virtual async Task DeleteAsync(TEntity entity)
        {
            await Database.DeleteAsync(entity);
        }

        public virtual async Task<IEnumerable<TEntity>> FindAll()
        {
            // Reads every row of the table into a list, which is empty for an empty table.
            return await Database.Table<TEntity>().ToListAsync();
        }

        public virtual async Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate)
        {
            // The predicate is added to the table query, and only the matching rows are collected;
            // no match gives an empty list.
            return await Database.Table<TEntity>().Where(predicate).ToListAsync();
        }
    }
}
