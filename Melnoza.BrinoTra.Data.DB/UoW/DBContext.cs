/*
 * Wraps one SQLite connection in a unit of work that keeps a transaction open at all times. The
 * constructor begins a transaction, and SaveChanges commits while DiscardChanges rolls back. Each
 * then begins the next transaction, so later work is grouped again. Dispose releases the
 * connection once.
 */
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Platform.Services;
using SQLite.Net;
using System;

namespace Melnoza.BrinoTra.Data.DB.UoW
{
    public class DBContext : IDBContext
    {
        private bool _disposed;

        private ISQLite _sqliteContext;
        private SQLiteConnection _connection;

        public DBContext(ISQLite context)
        {
            _sqliteContext = context;

            _connection = _sqliteContext.GetConnection();
            _connection.BeginTransaction();
        }

        public void DiscardChanges()
        {
            _connection.Rollback();
            // Beginning again right after the rollback keeps a transaction open for the next
            // operation.
            _connection.BeginTransaction();
        }

        public void SaveChanges()
        {
            _connection.Commit();
            // A new transaction starts right after the commit, so the next changes are grouped
            // until the next save or discard.
            _connection.BeginTransaction();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _connection.Dispose();
                    _sqliteContext = null;
                }
            }
            // This is set even when disposing is false, so any later Dispose call skips the
            // cleanup.
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
