// Stand-in for Plugin.Settings (Xam.Plugins.Settings), which NuGet here doesn't serve: only the
// members the app calls. Values are kept in a JSON file in the user's data folder, so the app
// remembers its city and cache between starts.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> _current = new Lazy<ISettings>(() => new FileSettings(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Melnoza.BrinoTra", "settings.json")));

        public static ISettings Current => _current.Value;
    }

    internal class FileSettings : ISettings
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public FileSettings(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The fileName argument of both methods is ignored in this stub, and every key goes into
        /// the one settings.json, unlike Xam.Plugins.Settings, where fileName names a separate
        /// preferences store.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (_lock)
            {
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        private Dictionary<string, string> Read()
        {
            return File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
