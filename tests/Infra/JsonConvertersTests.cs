/*
 * Checks the int, decimal, double and float Json.NET converters together: numbers quoted as
 * strings are read, empty, blank or null values give the type's default (null for int?), and
 * unquoted JSON numbers still parse.
 */
using Melnoza.BrinoTra.Infra.Library.Json;
using Newtonsoft.Json;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Infra
{
    public class JsonConvertersTests
    {
        private class Numbers
        {
            public int Inteiro { get; set; }
            public int? InteiroOpcional { get; set; }
            public double Real { get; set; }
            public decimal Dinheiro { get; set; }
            public float Fracao { get; set; }
        }

        /// <summary>
        /// Each call builds fresh settings holding only these four converters, so the results
        /// depend on them and on Json.NET's defaults alone.
        /// </summary>
        private static Numbers Read(string json)
        {
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new JsonIntConverter());
            settings.Converters.Add(new JsonDecimalConverter());
            settings.Converters.Add(new JsonDoubleConverter());
            settings.Converters.Add(new JsonFloatConverter());
            return JsonConvert.DeserializeObject<Numbers>(json, settings);
        }

        [Fact]
        public void NumbersSentAsStringsAreRead()
        {
            // The decimal arrives with a comma ("10,25") while the double and float use a dot, and
            // the decimal is still expected to come out as 10.25m.
            var n = Read("{\"Inteiro\":\"200\",\"InteiroOpcional\":\"7\",\"Real\":\"12.5\",\"Dinheiro\":\"10,25\",\"Fracao\":\"1.5\"}");

            Assert.Equal(200, n.Inteiro);
            Assert.Equal(7, n.InteiroOpcional);
            Assert.Equal(12.5, n.Real);
            Assert.Equal(10.25m, n.Dinheiro);
            Assert.Equal(1.5f, n.Fracao);
        }

        [Fact]
        public void EmptyOrNullValuesGiveTheDefault()
        {
            var n = Read("{\"Inteiro\":\"\",\"InteiroOpcional\":null,\"Real\":null,\"Dinheiro\":\" \",\"Fracao\":\"\"}");

            // An empty string for Inteiro and a single space for Dinheiro both fall back to 0, so
            // whitespace counts as empty.
            Assert.Equal(0, n.Inteiro);
            Assert.Null(n.InteiroOpcional);
            Assert.Equal(0, n.Real);
            Assert.Equal(0m, n.Dinheiro);
        }

        [Fact]
        public void PlainJsonNumbersStillParse()
        {
            // InteiroOpcional and Fracao are absent from this JSON and just keep their defaults.
            var n = Read("{\"Inteiro\":3,\"Real\":2.25,\"Dinheiro\":4.5}");

            Assert.Equal(3, n.Inteiro);
            Assert.Equal(2.25, n.Real);
            Assert.Equal(4.5m, n.Dinheiro);
        }
    }
}
