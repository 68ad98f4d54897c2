/*
 * Converts between a numeric amount and Brazilian real currency text in both directions of a
 * binding.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class ValorConverter : IValueConverter
    {
        #region "Metodos"
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()) || string.IsNullOrWhiteSpace(value.ToString()))
            {
                value = 0;
            }

            // Formatting always uses pt-BR and ignores the culture argument, while double.Parse
            // reads value.ToString() with the thread's current culture. With pt-BR, 1234.5 becomes
            // "R$ 1.234,50".
            CultureInfo cultureInfo = new CultureInfo("pt-BR");
            var valor = double.Parse(value.ToString()).ToString("C", cultureInfo);
            return valor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value.ToString()) || string.IsNullOrWhiteSpace(value.ToString()))
            {
                return 0;
            }

            // Strips every non-digit and treats the remaining digits as cents: "R$ 1.234,50"
            // becomes "123450", which becomes 1234.50m.
            string newValue = Regex.Replace(value.ToString(), @"\D", "");
            if(newValue.Length <= 0)
            {
                return decimal.Zero;
            }

            long castNewValue;
            // A digit run too long for a long gives decimal.Zero, and so does zero.
            if (!long.TryParse(newValue, out castNewValue))
            {
                return decimal.Zero;
            }

            if(castNewValue <= 0)
            {
                return decimal.Zero;
            }

            return (decimal) castNewValue / 100;
        }
        #endregion
    }

}
