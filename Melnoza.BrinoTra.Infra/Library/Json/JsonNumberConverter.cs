/*
 * Newtonsoft.Json converters that read int, decimal, double and float, and their nullable forms,
 * from loosely typed JSON. The base ReadJson turns each token into invariant-culture text, and
 * each subclass's Parse turns that text into its type. Writing passes the value through unchanged.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Infra.Library.Json
{
    /// <summary>
    /// Reads a number written as a JSON number or as a string ("12", "12.5", "12,5"); an empty
    /// string or null gives the default of the target (null for a nullable one).
    /// </summary>
    public abstract class JsonNumberConverter<T> : JsonConverter where T : struct
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T) || objectType == typeof(T?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            bool nullable = objectType == typeof(T?);
            // A blank string counts as no value, so "" or "  " never reaches Parse.
            if (reader.TokenType == JsonToken.Null || (reader.TokenType == JsonToken.String && string.IsNullOrWhiteSpace((string)reader.Value)))
            {
                return nullable ? null : default(T);
            }
            string text = Convert.ToString(reader.Value, CultureInfo.InvariantCulture).Trim();
            // A comma is taken as the decimal separator only when the text has no dot. "12,5"
            // becomes "12.5" and "1,234" becomes 1.234. "1.234,5" is left as it is, and Parse
            // rejects it under the invariant culture.
            if (reader.TokenType == JsonToken.String && text.Contains(",") && !text.Contains("."))
            {
                text = text.Replace(',', '.');
            }
            // Convert.ToString gives "True" or "False" for a boolean, which no Parse accepts, so a
            // boolean becomes "1" or "0".
            if (reader.TokenType == JsonToken.Boolean)
            {
                text = (bool)reader.Value ? "1" : "0";
            }
            return Parse(text);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        protected abstract T Parse(string text);
    }

    public class JsonIntConverter : JsonNumberConverter<int>
    {
        protected override int Parse(string text)
        {
            // Parsing through decimal lets an int accept "12.0" or "1e3". The cast truncates
            // toward zero, so "12.9" gives 12, and a value outside the int range throws.
            return (int)decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public class JsonDecimalConverter : JsonNumberConverter<decimal>
    {
        protected override decimal Parse(string text)
        {
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public class JsonDoubleConverter : JsonNumberConverter<double>
    {
        protected override double Parse(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public class JsonFloatConverter : JsonNumberConverter<float>
    {
        protected override float Parse(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
