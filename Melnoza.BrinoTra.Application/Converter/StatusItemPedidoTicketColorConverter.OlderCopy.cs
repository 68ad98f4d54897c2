/*
 * Maps a ticket item status to the text color a Xamarin.Forms binding shows: green for Confirmado,
 * dark orange for Pendente, black for anything else.
 */
namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class StatusItemPedidoTicketColorConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a color.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-status value falls back to the enum's default value and gets whatever
            // color that member would get.
            if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket)) == StatusItemPedidoTicket.Confirmado) return Color.Green;
            else if ((value as StatusItemPedidoTicket? ?? default(StatusItemPedidoTicket)) == StatusItemPedidoTicket.Pendente) return Color.DarkOrange;
            else return Color.Black;

        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is one-way in effect, so the value is returned unchanged.
            return value;
        }
    }
}
