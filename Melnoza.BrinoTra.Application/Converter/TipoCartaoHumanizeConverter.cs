using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The card type description (AreaDTO.TipoCartaoDesc) as the user reads it: words split on
    /// '_' and each word capitalised ("VALE_TRANSPORTE" → "Vale Transporte").
    /// </summary>
    public class TipoCartaoHumanizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var descricao = value.ToString().Replace('_', ' ').Trim().ToLower();

            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(descricao);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
