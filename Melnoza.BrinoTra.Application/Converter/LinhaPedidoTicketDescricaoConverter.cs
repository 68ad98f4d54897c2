namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Infra.Business.Entities;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class LinhaPedidoTicketDescricaoConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string describing the status of the ticket line
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as PedidoTicketBarcasDTO)?.ItemPedidoTicket?.line?.description ?? string.Empty;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
