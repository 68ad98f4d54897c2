/*
 * Picks an image file name for a bound ItemExtratoTicketDTO by matching its status against the
 * Descricao of the same four StatusExtratoTicketEnum entries the color converter uses. Null input,
 * another type or any other status, including CANCELED, gives an empty string.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusExtratoTicketIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            var ticket = value as ItemExtratoTicketDTO;
            if (ticket == null)
                return string.Empty;
            if (ticket.status.Equals(StatusExtratoTicketEnum.SOLD.Descricao))
                return "ic_utilizados.png";

            if (ticket.status.Equals(StatusExtratoTicketEnum.USED.Descricao))
                return "ic_nao_aprovado.png";
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.EXPIRED.Descricao))
                return "ic_vencidos.png";
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.REPAYED.Descricao))
                return "ic_ressarcidos.png";

            return string.Empty;
        }

        /// <summary>
        /// ConvertBack throws NotImplementedException, so this converter only works in one-way
        /// bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
