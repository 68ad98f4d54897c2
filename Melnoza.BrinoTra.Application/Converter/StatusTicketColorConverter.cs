/*
 * Colors a bound PedidoTicketBarcasDTO from its own ticketEventStatus rather than from
 * ItemPedidoTicket, using literal codes such as "SOLD" and "USED". A null value, or a null or
 * unknown code, gives "#000000". A value of another type gives an empty string.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusTicketColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorDefault = "#000000";

            if (value == null)

                return colorDefault;

            var pedido = value as PedidoTicketBarcasDTO;

            if (pedido == null)

                return string.Empty;

            // Every check tests for null before Equals, so a DTO without ticketEventStatus simply
            // gets the default color.
            if (pedido.ticketEventStatus != null && pedido.ticketEventStatus.Equals("SOLD"))
                return "#008000";

            if (pedido.ticketEventStatus != null && pedido.ticketEventStatus.Equals("EXPIRED"))
                return "#646464";

            // The REPAYED and AWAIT_REPAY colors are the reverse of those in
            // StatusItemPedidoTicketColorConverter.
            if (pedido.ticketEventStatus != null && pedido.ticketEventStatus.Equals("REPAYED"))
                return "#134a9e";
            
            if (pedido.ticketEventStatus != null && pedido.ticketEventStatus.Equals("AWAIT_REPAY"))
                return "#f2830a";
            
            if (pedido.ticketEventStatus != null && pedido.ticketEventStatus.Equals("USED"))
                return "#B22222";

            return colorDefault;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
