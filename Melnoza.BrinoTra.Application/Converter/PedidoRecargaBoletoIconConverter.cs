using Melnoza.BrinoTra.Infra.Business.Entities;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The boleto icon of an order (PedidoDTO) that has a boleto to open (UrlBoleto), tapped to
    /// open it; no icon for the other orders.
    /// </summary>
    public class PedidoRecargaBoletoIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var pedido = value as PedidoDTO;

            if (pedido == null || string.IsNullOrEmpty(pedido.UrlBoleto))
                return string.Empty;

            return "ic_boleto.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
