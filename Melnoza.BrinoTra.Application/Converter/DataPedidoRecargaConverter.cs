using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The date of an order (PedidoDTO.DataPedido, as the server sends it) for the order lists:
    /// "Data do Pedido: dd/MM/yyyy às HH:mm"; text that is not a date is shown as it came.
    /// </summary>
    public class DataPedidoRecargaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            DateTime dataPedido;
            if (value is DateTime data)
                dataPedido = data;
            else if (!DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dataPedido))
                return value.ToString();

            return $"Data do Pedido: {dataPedido:dd/MM/yyyy} às {dataPedido:HH:mm}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
