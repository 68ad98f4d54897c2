/*
 * Picks the favourite-line icon file: ic_favorito.png only for a boxed true, and
 * ic_nao_favorito.png for false, null or any non-bool value. Conversion is one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class LinhaFavoritaIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool favorito && favorito)
                return "ic_favorito.png";

            return "ic_nao_favorito.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
