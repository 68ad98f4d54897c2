/*
 * Chooses an icon file name for a bound PedidoTicketBarcasDTO in two stages. It first checks the
 * literal codes in ItemPedidoTicket.itemTicketStatusEnum. If none matched, it checks
 * ItemPedidoTicket.status for Atendido, Reagendado and ReagendadoNovamente orders, using the
 * IsOnibus, IsBarcas and scheduling flags. Null input, another type or no match gives an empty
 * string.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusItemPedidoTicketIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var pedido = value as PedidoTicketBarcasDTO;

            if (pedido == null)
                return string.Empty;

            // Item codes are checked first, so any matching itemTicketStatusEnum wins over the
            // status-based icons below.
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("SOLD"))
                return "ic_utilizados.png";

            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("EXPIRED"))
                return "ic_vencidos.png";

            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("REPAYED"))
                return "ic_usados.png";
            
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("AWAIT_REPAY"))
                return "ic_ressarcidos.png";
            
            if (pedido.ItemPedidoTicket.itemTicketStatusEnum != null && pedido.ItemPedidoTicket.itemTicketStatusEnum.Equals("USED"))
                return "ic_nao_aprovado.png";
            
            // ItemPedidoTicket.status is read without a null check, so it must be set whenever no
            // item code matched.
            if (pedido.ItemPedidoTicket.status.Equals(Infra.Business.Entities.Enums.StatusPedidoTicketEnum.Atendido.CodigoIngles) ||
                pedido.ItemPedidoTicket.status.Equals(Infra.Business.Entities.Enums.StatusPedidoTicketEnum.Reagendado.CodigoIngles) ||
                pedido.ItemPedidoTicket.status.Equals(Infra.Business.Entities.Enums.StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles))
            {
                // IsOnibus is tested before IsBarcas, so it wins if both are set.
                if (pedido.IsOnibus)
                    return "ic_utilizados.png";

                if (pedido.IsBarcas)
                {
                    // Within IsBarcas, the vehicle flags take priority over the pedestrian ones.
                    // An IsBarcas order with neither pair set falls through to the empty string.
                    if (pedido.IsHoraMarcadaVeiculo || pedido.IsReagendamentoHMVeiculo)
                        return "ic_hora_marcada_veiculo.png";
                    else if (pedido.IsHoraMarcadaPedestre || pedido.IsReagendamentoHMPedestre)
                        return "ic_hora_marcada_ticket.png";
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
