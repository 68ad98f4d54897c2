namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Infra.Business.Entities;
    using System;
    using System.Globalization;
    using Xamarin.Forms;
    public class LinhaPedidoTicketCodigoConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string or null if structure is not present in the receiving value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as PedidoTicketBarcasDTO)?.ItemPedidoTicket?.line?.code ?? string.Empty;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
