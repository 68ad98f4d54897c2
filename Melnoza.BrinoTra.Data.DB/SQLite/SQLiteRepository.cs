/*
 * Persists and queries one entity type over a blocking SQLite connection taken from the injected
 * ISQLite context. The constructor gets the connection, then creates the entity's table, and each
 * public method makes one direct call on that connection.
 */
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data;
using Melnoza.BrinoTra.Infra.Platform.Services;
using SQLite.Net;
using SQLite.Net.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Melnoza.BrinoTra.Data.DB.SQLite
{
    public class SQLiteRepository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private readonly SQLiteConnection Database;

        public SQLiteRepository(ISQLite context)
        {
            Database = context.GetConnection();

            // This must follow the assignment above, since CreateTable uses Database.
            CreateTable();
        }

        protected virtual void CreateTable()
        {
            // CreateFlags.None requests no extra creation options for the table.
            Database.CreateTable<TEntity>(CreateFlags.None);
        }

        public virtual void Insert(TEntity entity)
        {
            Database.Insert(entity);
        }

        public virtual void Update(TEntity entity)
        {
            Database.Update(entity);
        }

        public virtual void Delete(TEntity entity)
        {
            Database.Delete(entity);
        }

        public virtual IEnumerable<TEntity> FindAll()
        {
            // ToList runs the query at once, so callers get a finished list, not a deferred query.
            return Database.Table<TEntity>().ToList();
        }

        public virtual IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            // The predicate filters the table query, and the matches are materialized before
            // returning.
            return Database.Table<TEntity>().Where(predicate).ToList();
        }
    }
}
