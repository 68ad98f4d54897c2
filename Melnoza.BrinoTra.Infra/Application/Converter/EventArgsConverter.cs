using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// For EventToCommandBehavior: gives the command the event args as EventArgs, null for anything
    /// else.
    /// </summary>
    public class EventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as EventArgs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
