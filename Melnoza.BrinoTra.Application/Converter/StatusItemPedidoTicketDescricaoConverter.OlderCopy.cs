/*
 * Turns a ticket item status into the label a binding displays. Any status other than the four
 * handled returns null, so the bound control shows no text.
 */
namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class StatusItemPedidoTicketDescricaoConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string or null if is not a accepted value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each test repeats the same cast. Null or a non-status value becomes the enum's
            // default and gets that member's label if it is one of these four.
            if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket))
                == StatusItemPedidoTicket.Confirmado) return "Confirmado";
            if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket))
                == StatusItemPedidoTicket.Pendente) return "Pendente";
            // Consumido shares the Confirmado label, so a used ticket reads as confirmed.
            if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket))
                == StatusItemPedidoTicket.Consumido) return "Confirmado";
            if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket))
                == StatusItemPedidoTicket.Cancelado) return "Cancelado";
            return null;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
