namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Infra.Business.Entities;
    using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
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
            var status = (value as PedidoTicketBarcasDTO)?.ItemPedidoTicket?.status;

            if (status == StatusPedidoTicketEnum.Atendido.CodigoIngles
                || status == StatusPedidoTicketEnum.Reagendado.CodigoIngles
                || status == StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles)
                return "Válido";
            if (status == StatusPedidoTicketEnum.AguardandoPagamento.CodigoIngles)
                return "Pendente";
            return "Indefinido";
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
