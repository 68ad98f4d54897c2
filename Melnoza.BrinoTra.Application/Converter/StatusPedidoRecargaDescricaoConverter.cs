/*
 * Turns a bound PedidoDTO into display text by matching Status against the Descricao of
 * StatusPedidoRecargaEnum entries and returning the matching entry's Alias. Null input or another
 * type gives an empty string.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusPedidoRecargaDescricaoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var pedido = value as PedidoDTO;

            if (pedido == null)
                return string.Empty;

            // Status must be non-null, because Equals is called on it directly.
            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Atendido.Descricao))
                return StatusPedidoRecargaEnum.Atendido.Alias;

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Excluido.Descricao))
                return StatusPedidoRecargaEnum.Excluido.Alias;

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao))
                return StatusPedidoRecargaEnum.AguardandoAtendimento.Alias;

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoPagamento.Descricao))
                return StatusPedidoRecargaEnum.AguardandoPagamento.Alias;

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Efetivado.Descricao))
                return StatusPedidoRecargaEnum.Efetivado.Alias;

            // An unmatched status is shown raw with a prefix; for example, a Status of "ABC"
            // yields "Status: ABC".
            return $"Status: {pedido.Status}" ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
