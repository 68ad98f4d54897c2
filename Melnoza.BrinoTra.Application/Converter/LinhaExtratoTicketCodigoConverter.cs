/*
 * One-way converter that shows the ticket id of a statement ticket item. Null gives empty text,
 * and any other object shows its own ToString text.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class LinhaExtratoTicketCodigoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var ticket = value as ItemExtratoTicketDTO;

            if (ticket == null)
                return value.ToString();

            // A ticket whose ticketId is null shows as empty text.
            return ticket.ticketId ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
