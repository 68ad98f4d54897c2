/*
 * One-way DateTime formatter for bindings, giving day, month, year and 24-hour time.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// A date and time (the trip's DataHoraViagem) as "dd/MM/yyyy HH:mm".
    /// </summary>
    public class DataHoraConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-DateTime value, text included, yields an empty string instead of an
            // exception.
            if (!(value is DateTime dataHora))
                return string.Empty;

            // No format provider is passed, so the current culture supplies the separator that
            // replaces '/'.
            return dataHora.ToString("dd/MM/yyyy HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
