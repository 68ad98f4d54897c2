using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The time of a date (the start and end of a service period) as "HH:mm".
    /// </summary>
    public class HoraConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime hora))
                return string.Empty;

            return hora.ToString("HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
