namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Infra.Business.Entities;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class MeusTicketsBarcasValorConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns the value of the ticket order (the total for hora marcada)
        /// if not a ticket order, returns same value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PedidoTicketBarcasDTO pedido)
            {
                return pedido.isHoraMarcada ? pedido.ValorTotalHoraMarcada : pedido.ItemPedidoTicket?.value ?? 0d;
            }
            return value;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
