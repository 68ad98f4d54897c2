using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// A date as "dd/MM/yyyy"; a date held in a string is read in the current culture first
    /// (a string that is no date is shown as it is).
    /// </summary>
    public class DataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTime date:
                    return date.ToString("dd/MM/yyyy", culture);
                case string text when DateTime.TryParse(text, culture, DateTimeStyles.None, out DateTime parsed):
                    return parsed.ToString("dd/MM/yyyy", culture);
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
