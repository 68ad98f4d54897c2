/*
 * Colors a bound PedidoDTO by its Status, compared with the Descricao of five
 * StatusPedidoRecargaEnum entries. Null input, another type or an unknown status falls back to
 * "#000000".
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusPedidoRecargaColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorDefault = "#000000";

            if (value == null)

                return colorDefault;

            var pedido = value as PedidoDTO;

            if (pedido == null)

                return colorDefault;

            // Status is compared without a null check, so it must be set on every PedidoDTO bound
            // here.
            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoPagamento.Descricao))
                return "#646464";

            // Atendido and Efetivado share "#008000", so the two states get the same color.
            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Atendido.Descricao))
                return "#008000";

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao))
                return "#134a9e";

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Excluido.Descricao))
                return "#7e0000";

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Efetivado.Descricao))
                return "#008000";

            return colorDefault;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
