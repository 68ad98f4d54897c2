/*
 * Maps a bound PedidoDTO's Status, compared with StatusPedidoRecargaEnum Descricao values, to an
 * icon file name. Null input, another type or an unknown status gives an empty string.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusPedidoRecargaIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var pedido = value as PedidoDTO;

            if (pedido == null)
                return string.Empty;

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoPagamento.Descricao))
                return "ic_aguardando.png";

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Atendido.Descricao) ||
                pedido.Status.Equals(StatusPedidoRecargaEnum.Efetivado.Descricao))
                return "ic_utilizados.png";

            // AguardandoAtendimento reuses ic_ressarcidos.png, the icon that the extrato ticket
            // converter gives repaid tickets.
            if (pedido.Status.Equals(StatusPedidoRecargaEnum.AguardandoAtendimento.Descricao))
                return "ic_ressarcidos.png";

            if (pedido.Status.Equals(StatusPedidoRecargaEnum.Excluido.Descricao))
                return "ic_cancelados.png";

            return string.Empty;
        }

        /// <summary>
        /// ConvertBack throws, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
