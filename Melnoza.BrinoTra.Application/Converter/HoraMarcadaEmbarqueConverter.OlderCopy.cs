namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Sm.Services.Entity.Common;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class HoraMarcadaEmbarqueConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns embarque if value is not null or null if is null
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataHoraLocal || value is DataHoraLocal?)
            {
                return ((DataHoraLocal)value).DateTime.ToString("HH:mm 'hrs'");
            }
            if (value is DateTime || value is DateTime?)
            {
                return ((DateTime)value).ToString("HH:mm 'hrs'");
            }
            return null;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
