/*
 * Turns a bound ItemExtratoTicketDTO into display text by matching its status against the
 * Descricao of StatusExtratoTicketEnum entries and returning the matching entry's Alias. The used,
 * repaid and canceled states also get a timestamp appended. Null input, another type or an unknown
 * status gives an empty string. Unlike the color and icon converters for this DTO, it also handles
 * CANCELED.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusExtratoTicketDescricaoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var ticket = value as ItemExtratoTicketDTO;

            if (ticket == null)
                return string.Empty;
            

            if (ticket.status.Equals(StatusExtratoTicketEnum.SOLD.Descricao))
                return StatusExtratoTicketEnum.SOLD.Alias;

            if (ticket.status.Equals(StatusExtratoTicketEnum.USED.Descricao))
            {
                DateTime date = ticket.saleDate;
                // Each timestamp is written as the Alias, a colon, the date as dd/MM/yyyy, "às",
                // then the 24-hour time as HH:mm:ss, using the stored DateTime as is. The "/" in
                // the pattern becomes the current culture's date separator. The used state takes
                // its timestamp from saleDate.
                return $"{StatusExtratoTicketEnum.USED.Alias}: {date.ToString("dd/MM/yyyy")} às {date.ToString("HH:mm:ss")}";
            }
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.EXPIRED.Descricao))
                return StatusExtratoTicketEnum.EXPIRED.Alias;
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.REPAYED.Descricao))
            {
                DateTime date = ticket.repaymentDate;
                // Repaid tickets take their timestamp from repaymentDate.
                return $"{StatusExtratoTicketEnum.REPAYED.Alias}: {date.ToString("dd/MM/yyyy")} às {date.ToString("HH:mm:ss")}";
            }
            
            if (ticket.status.Equals(StatusExtratoTicketEnum.CANCELED.Descricao))
            {
                DateTime date = ticket.atualizacaoStatus;
                // Canceled tickets take their timestamp from atualizacaoStatus.
                return $"{StatusExtratoTicketEnum.CANCELED.Alias}: {date.ToString("dd/MM/yyyy")} às {date.ToString("HH:mm:ss")}";
            }
            
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
