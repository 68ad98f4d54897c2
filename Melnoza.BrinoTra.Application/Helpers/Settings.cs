/*
 * Static wrapper over CrossSettings that exposes one string setting stored under "settings_key".
 * Reads return an empty string until a value has been stored, and each write replaces the stored
 * value.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Melnoza.BrinoTra.Application.Helpers
{
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        static readonly string SettingsDefault = string.Empty;

        private static ISettings AppSettings
        {
            // CrossSettings.Current is fetched on each access rather than cached, so every read
            // and write goes through the plugin's current instance.
            get { return CrossSettings.Current; }
        }

        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
            set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
        }
    }
}
