namespace Melnoza.BrinoTra.Application.Converter
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class DataHoraCultureConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string or null if structure is not present in the receiving value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime || value is DateTime?)
            {
                return ((DateTime)value).ToString("dd/MM/yyyy HH:mm", CultureInfo.CurrentCulture);
            }
            return null;
        }

        /// <summary>Method to convert back to source value type</summary>
        /// <returns>
        /// Returns a system value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as DateTime? ?? default(DateTime);
        }
    }
}
