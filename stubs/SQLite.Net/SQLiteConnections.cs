// Stand-in for SQLite.Net-PCL (namespaces SQLite.Net, SQLite.Net.Async, SQLite.Net.Interop), which
// NuGet here doesn't serve: only the members the app calls, handing the work on to sqlite-net-pcl.
// The app's repositories only constrain their entities to classes, while sqlite-net-pcl asks for
// new(), so the generic calls go through reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace SQLite.Net.Interop
{
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        AllImplicit = 3,
        AutoIncPK = 4,
        FullTextSearch3 = 0x100,
        FullTextSearch4 = 0x200
    }
}

namespace SQLite.Net
{
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath) : base(databasePath)
        {
        }

        public int CreateTable<T>(Interop.CreateFlags createFlags) where T : class
        {
            return (int)CreateTable(typeof(T), (global::SQLite.CreateFlags)createFlags);
        }

        public new TableQuery<T> Table<T>() where T : class
        {
            return new TableQuery<T>(Generic.Call<System.Collections.IEnumerable>(this, typeof(T), "Table"));
        }
    }

    /// <summary>
    /// This query has only Where and enumeration, unlike SQLite.Net-PCL's TableQuery, which also
    /// builds OrderBy, Take, Skip and Count into the SQL; here those LINQ calls run in memory over
    /// every row that Where lets through.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T> where T : class
    {
        private readonly System.Collections.IEnumerable _query;

        internal TableQuery(System.Collections.IEnumerable query)
        {
            _query = query;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new TableQuery<T>((System.Collections.IEnumerable)_query.GetType().GetMethod("Where").Invoke(_query, new object[] { predicate }));
        }

        public IEnumerator<T> GetEnumerator() => _query.Cast<T>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class Generic
    {
        public static TResult Call<TResult>(object target, Type type, string name, params object[] args)
        {
            var method = target.GetType().BaseType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .First(m => m.Name == name && m.IsGenericMethodDefinition && m.GetParameters().Length == args.Length);
            try
            {
                return (TResult)method.MakeGenericMethod(type).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection : global::SQLite.SQLiteAsyncConnection
    {
        public SQLiteAsyncConnection(string databasePath) : base(databasePath)
        {
        }

        public Task CreateTableAsync<T>() where T : class
        {
            return CreateTableAsync(typeof(T));
        }

        public new AsyncTableQuery<T> Table<T>() where T : class
        {
            return new AsyncTableQuery<T>(Generic.Call<object>(this, typeof(T), "Table"));
        }
    }

    public class AsyncTableQuery<T> where T : class
    {
        private readonly object _query;

        internal AsyncTableQuery(object query)
        {
            _query = query;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new AsyncTableQuery<T>(_query.GetType().GetMethod("Where").Invoke(_query, new object[] { predicate }));
        }

        public async Task<List<T>> ToListAsync()
        {
            var list = (System.Collections.IEnumerable)await (dynamic)_query.GetType().GetMethod("ToListAsync").Invoke(_query, null);
            return list.Cast<T>().ToList();
        }
    }
}
