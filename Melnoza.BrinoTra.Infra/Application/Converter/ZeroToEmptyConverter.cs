using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// Shows a number in an entry, leaving it empty for 0; back, an empty or unreadable entry
    /// gives 0.
    /// </summary>
    public class ZeroToEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || System.Convert.ToDecimal(value, culture) == 0m)
            {
                return string.Empty;
            }
            return System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal.TryParse(value as string, NumberStyles.Number, culture, out decimal number);
            return System.Convert.ChangeType(number, Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
        }
    }
}
