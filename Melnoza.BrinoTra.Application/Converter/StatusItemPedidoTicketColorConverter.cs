/*
 * Colors a bound PedidoTicketBarcasDTO from ItemPedidoTicket.itemTicketStatusEnum, compared with
 * literal codes such as "SOLD" and "USED" rather than enum entries. A null value, or a null or
 * unknown code, gives "#000000". A value of another type gives an empty string.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusItemPedidoTicketColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorDefault = "#000000";

            if (value == null)

                return colorDefault;

            var pedido = value as PedidoTicketBarcasDTO;
            if (pedido == null)

                return string.Empty;

            // Each check tests the code for null before calling Equals. ItemPedidoTicket itself is
            // dereferenced without a check and must be set.
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("SOLD"))
                return "#008000";

            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("EXPIRED"))
                return "#646464";

            // REPAYED and AWAIT_REPAY get the reverse of the colors StatusTicketColorConverter
            // gives them.
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("REPAYED"))
                return "#f2830a";
            
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("AWAIT_REPAY"))
                return "#134a9e";
            
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("USED"))
                return "#B22222";

            return colorDefault;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
