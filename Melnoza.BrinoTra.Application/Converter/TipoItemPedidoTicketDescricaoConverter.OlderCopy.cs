namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class TipoItemPedidoTicketDescricaoConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns a string or null if is not a accepted value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value as TipoItemPedidoTicket? ?? default(TipoItemPedidoTicket))
                == TipoItemPedidoTicket.Original) return "Original";
            if ((value as TipoItemPedidoTicket? ?? default(TipoItemPedidoTicket))
                == TipoItemPedidoTicket.Cancelado) return "Sem Validade";
            if ((value as TipoItemPedidoTicket? ?? default(TipoItemPedidoTicket))
                == TipoItemPedidoTicket.Reagendamento) return "Reagendado";
            return null;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
