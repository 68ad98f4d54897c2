// Stand-in for Xamarin.Essentials' SecureStorage (the served package throws on this platform):
// the values are kept in a JSON file in the user's data folder ($XDG_DATA_HOME or ~/.local/share,
// folder Melnoza.BrinoTra) that only the user may read, so a saved password outlives the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly string _path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Melnoza.BrinoTra", "securestorage.json");

        private static readonly object _lock = new object();

        /// <summary>
        /// The value kept under the key, or null when there is none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(values));
                if (!OperatingSystem.IsWindows())
                {
                    File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
                }
                return Task.CompletedTask;
            }
        }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
