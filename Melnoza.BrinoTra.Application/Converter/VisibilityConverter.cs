/*
 * Turns a bound value into a bool visibility flag. Null is false, a bool passes through, and text
 * is true only when it has a non-whitespace character. Any other object is true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            if (value is bool visivel)
                return visivel;

            if (value is string texto)
                return !string.IsNullOrWhiteSpace(texto);

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
