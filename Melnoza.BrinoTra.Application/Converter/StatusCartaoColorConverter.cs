/*
 * Chooses a hex colour string for a card from its Status. "A" and "U" keep the default colour, and
 * any other status switches to a second colour. A null value or one that is not a CartaoDTO also
 * gets the default, so it is drawn like an "A" or "U" card.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Application.Converter
{
    class StatusCartaoColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string color = "#134a9e";

            if(value == null)
            {
                return color;
            }

            CartaoDTO cartao = value as CartaoDTO;
            if(cartao == null)
            {
                return color;
            }

            // This is the same test as in StatusCartaoIconConverter, so keep both in step to make
            // the colour and the icon agree.
            if (!(cartao.Status.Equals("A") || cartao.Status.Equals("U")))
            {
                color = "#646464";
            }

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
