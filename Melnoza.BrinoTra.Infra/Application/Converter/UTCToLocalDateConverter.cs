using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// A date the server sent in UTC, in the device's time zone.
    /// </summary>
    public class UTCToLocalDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime date ? date.UTCToLocalTime(culture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
