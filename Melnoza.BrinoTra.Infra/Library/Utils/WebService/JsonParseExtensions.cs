/*
 * Deserializes JSON into T without throwing on malformed input. A JsonException, or a JSON null,
 * gives false with result set to default(T); a non-null result gives true.
 */
using System;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Infra.Library.Utils.WebService
{
    public static class JsonParseExtensions
    {
        public static bool TryParseJsonToType<T>(this string json, JsonSerializerSettings settings, out T result)
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json, settings);
                return result != null;
            }
            catch (JsonException)
            {
                result = default(T);
                return false;
            }
        }
    }
}
