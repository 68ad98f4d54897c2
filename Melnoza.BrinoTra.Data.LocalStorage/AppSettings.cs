/*
 * Stores each data set of the app as a plain string in the platform key-value settings store from
 * Plugin.Settings, with one fixed key per data set. Every getter returns the stored string, or an
 * empty string if the key has never been written. Every setter adds the value or overwrites the
 * old one. Both run the settings call on the thread pool through Task.Run and return a task to
 * await. The strings mean nothing here; the repositories store whole JSON arrays in them and parse
 * them back.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Data.LocalStorage
{
    public static class AppSettings
    {
        /// <summary>
        /// Each key names a separate entry in the settings store. Changing a key string makes
        /// previously saved data unreachable, because reads then fall back to the empty default.
        /// </summary>
        private const string AppCacheKey = "appcache";
        private static readonly string AppCacheDefault = string.Empty;

        private const string UsuariosKey = "usuarios";
        private static readonly string UsuariosDefault = string.Empty;

        private const string CartoesKey = "cartoes";
        private static readonly string CartoesDefault = string.Empty;

        private const string LinhasFavoritasKey = "linhasfavoritas";
        private static readonly string LinhasFavoritasDefault = string.Empty;

        private const string PedidosRecargasKey = "pedidoRecarga";

        private static readonly string PedidosRecargasDefault = string.Empty;

        private const string TicketsKey = "tickets";

        private static readonly string TicketsDefault = string.Empty;

        /// <summary>
        /// Resolved on every access rather than cached, so each call goes through
        /// CrossSettings.Current.
        /// </summary>
        private static ISettings Settings => CrossSettings.Current;


        public static async Task<string> GetAppCache()
        {


            return await Task.Run(() =>
            {
                // GetValueOrDefault returns AppCacheDefault, an empty string, when nothing is
                // stored under the key, so callers must read an empty result as no data.
                return Settings.GetValueOrDefault(AppCacheKey, AppCacheDefault);
            });
        }

        public static async Task SetAppCache(string value)
        {
            await Task.Run(() =>
            {
                // AddOrUpdateValue replaces any previous value outright with no merge, so callers
                // must pass the complete serialized collection each time.
                Settings.AddOrUpdateValue(AppCacheKey, value);
            });
        }

        #region Usuarios

        public static async Task<string> GetUsuarios()
        {
            return await Task.Run(() =>
            {
                return Settings.GetValueOrDefault(UsuariosKey, UsuariosDefault);
            });
        }

        public static async Task SetUsuarios(string value)
        {
            await Task.Run(() =>
            {
                Settings.AddOrUpdateValue(UsuariosKey, value);
            });
        }
        #endregion Usuarios

        #region Cartoes

        public static async Task<string> GetCartoes()
        {
            return await Task.Run(() =>
            {
                return Settings.GetValueOrDefault(CartoesKey, CartoesDefault);
            });
        }

        public static async Task SetCartoes(string value)
        {
            await Task.Run(() =>
            {
                Settings.AddOrUpdateValue(CartoesKey, value);
            });
        }
        #endregion Cartoes

        #region LinhasFavoritas

        public static async Task<string> GetLinhasFavoritas()
        {
            return await Task.Run(() =>
            {
                return Settings.GetValueOrDefault(LinhasFavoritasKey, LinhasFavoritasDefault);
            });
        }

        public static async Task SetLinhasFavoritas(string value)
        {
            await Task.Run(() =>
            {
                Settings.AddOrUpdateValue(LinhasFavoritasKey, value);
            });
        }
        #endregion LinhasFavoritas

        #region PedidoRecarga

        public static async Task<string> GetPedidosRecargas()
        {
            return await Task.Run(() =>
            {
                return Settings.GetValueOrDefault(PedidosRecargasKey, PedidosRecargasDefault);
            });
        }

        public static async Task SetPedidosRecargas(string value)
        {
            await Task.Run(() =>
            {
                Settings.AddOrUpdateValue(PedidosRecargasKey, value);
            });
        }
        #endregion PedidoRecarga

        #region Tickets
        public static async Task<string> GetTickets()
        {
            return await Task.Run(() =>
            {
                return Settings.GetValueOrDefault(TicketsKey, TicketsDefault);
            });
        }

        public static async Task SetTickets(string value)
        {
            await Task.Run(() =>
            {
                Settings.AddOrUpdateValue(TicketsKey, value);
            });
        }
        #endregion Tickets
    }
}
