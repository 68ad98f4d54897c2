using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The date and time of a statement event (ExtratoUsuarioDTO.dataHora):
    /// "Data: dd/MM/yyyy às HH:mm".
    /// </summary>
    public class DataHoraExtratoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime dataHora))
                return string.Empty;

            return $"Data: {dataHora:dd/MM/yyyy} às {dataHora:HH:mm}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
