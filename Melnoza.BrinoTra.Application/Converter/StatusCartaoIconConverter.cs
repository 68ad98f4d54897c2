/*
 * Chooses the icon file name for a card from its Status, using the same rule as
 * StatusCartaoColorConverter. "A" or "U" keeps ic_recarga.png, and any other status gives
 * ic_vencidos.png. A null value or one that is not a CartaoDTO also falls back to ic_recarga.png.
 * The result is a file name string, not an image object.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Application.Converter
{
    class StatusCartaoIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string image = "ic_recarga.png";

            if (value == null)
            {
                return image;
            }

            CartaoDTO cartao = value as CartaoDTO;
            if (cartao == null)
            {
                return image;
            }

            // For example, a Status of "B" gives ic_vencidos.png.
            if (!(cartao.Status.Equals("A") || cartao.Status.Equals("U")))
            {
                image = "ic_vencidos.png";
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
