namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class ReagendamentoPedidoTicketDescricaoConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string or null if structure is not present in the receiving value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as StatusItemPedidoTicket? ?? default)
            {
                case StatusItemPedidoTicket.Confirmado:
                    return "Válido";
                case StatusItemPedidoTicket.Pendente:
                    return "Pendente";
                default:
                    return "Indefinido";
            }
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
