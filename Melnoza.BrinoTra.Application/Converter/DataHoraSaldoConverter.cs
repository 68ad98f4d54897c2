/*
 * Turns a balance timestamp held as text into display text. The value's string form is parsed with
 * a fixed pattern under en-US, then written back as a short date, the word "às" and a 24-hour time
 * in the current culture. A null value gives an empty string, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    class DataHoraSaldoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string txtInformacao = string.Empty;

            if(value == null)
            {
                return txtInformacao;
            }

            var dataDefault = new CultureInfo("en-US");

            // ParseExact throws FormatException unless the text matches the pattern exactly,
            // including one fractional-second digit. For example, a time part of 14:05:30.0 parses
            // and 14:05:30 does not.
            DateTime? dtSaldo = DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss.f", dataDefault);
            DateTime dt = dtSaldo.Value;

            // In custom formats, '/' and ':' are replaced by the current culture's date and time
            // separators, so the output may not show slashes or colons.
            string strData = dt.ToString("dd/MM/yy", CultureInfo.CurrentCulture);
            string strHora = dt.ToString("HH:mm", CultureInfo.CurrentCulture);

            txtInformacao = string.Format($"{strData} às {strHora}");

            return txtInformacao;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
