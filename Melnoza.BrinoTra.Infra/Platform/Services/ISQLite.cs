/*
 * Supplies synchronous and asynchronous SQLite.Net connections to the app's local database.
 */
using SQLite.Net;
using SQLite.Net.Async;

namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();

        SQLiteAsyncConnection GetAsyncConnection();
    }
}
