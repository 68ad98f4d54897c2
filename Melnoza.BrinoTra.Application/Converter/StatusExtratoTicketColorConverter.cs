/*
 * Maps a bound ItemExtratoTicketDTO to a hex color string by comparing its status with the
 * Descricao of four StatusExtratoTicketEnum entries. It returns "#000000" when the value is null,
 * is another type or has any other status.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusExtratoTicketColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorDefault = "#000000";

            if (value == null)
                return colorDefault;
            var ticket = value as ItemExtratoTicketDTO;
            if (ticket == null)
                return colorDefault;

            // Checks run top to bottom and the first match returns. status is read without a null
            // check, so it must be set on every ticket that reaches this point.
            if (ticket.status.Equals(StatusExtratoTicketEnum.SOLD.Descricao))
                return "#6abc5c";

            if (ticket.status.Equals(StatusExtratoTicketEnum.USED.Descricao))
                return "#B22222";
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.EXPIRED.Descricao))
                return "#646464";
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.REPAYED.Descricao))
                return "#134a9e";

            return colorDefault;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
