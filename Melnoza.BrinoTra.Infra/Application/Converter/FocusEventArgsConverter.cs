using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// For EventToCommandBehavior: gives the command the focus args as FocusEventArgs, null for
    /// anything else.
    /// </summary>
    public class FocusEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as FocusEventArgs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
