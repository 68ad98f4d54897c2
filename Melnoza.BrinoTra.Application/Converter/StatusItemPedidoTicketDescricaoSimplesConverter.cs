/*
 * Builds the same status text as StatusItemPedidoTicketDescricaoConverter from
 * ItemPedidoTicket.status and StatusPedidoTicketEnum CodigoIngles values, with two differences.
 * First, the expiration time goes through the UTCToLocalTime extension and is shown without
 * seconds. Second, only Cancelado follows the shared Atendido, Reagendado and ReagendadoNovamente
 * branch, so the Ressarcido code gets an empty string.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusItemPedidoTicketDescricaoSimplesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            var pedido = value as PedidoTicketBarcasDTO;

            if (pedido == null)
                return string.Empty;

            if (pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.AguardandoPagamento.CodigoIngles))
                return StatusPedidoTicketEnum.AguardandoPagamento.Descricao;

            if (pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.AguardandoAtendimento.CodigoIngles))
                return StatusPedidoTicketEnum.AguardandoAtendimento.Descricao;

            if (pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles) ||
                pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles) ||
                pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles))
            {
                // With IsBarcas and either IsHoraMarcada flag set, the bare Atendido description
                // is returned and no date is shown.
                if (pedido.IsBarcas && (pedido.IsHoraMarcadaVeiculo || pedido.IsHoraMarcadaPedestre))
                    return StatusPedidoTicketEnum.Atendido.Descricao ?? "";

                if (pedido.ItemPedidoTicket.ticketExpirationDate.HasValue)
                {
                    // UTCToLocalTime comes from Infra.Library.Extensions and takes the current
                    // culture. The text then reads Atendido's Descricao, "até", dd/MM/yy, "às" and
                    // HH:mm.
                    var DTViagem = pedido.ItemPedidoTicket.ticketExpirationDate.Value.UTCToLocalTime(CultureInfo.CurrentCulture);
                    string data = DTViagem.ToString("dd/MM/yy", CultureInfo.CurrentCulture);
                    string hora = DTViagem.ToString("HH:mm", CultureInfo.CurrentCulture);

                    return $"{StatusPedidoTicketEnum.Atendido.Descricao} até {data} às {hora}";
                }
            }
            else if (pedido.ItemPedidoTicket.status.Equals(StatusPedidoTicketEnum.Cancelado.CodigoIngles))
                return StatusPedidoTicketEnum.Cancelado.Descricao;

            // Reached for any unmatched code, and from the shared branch when neither inner return
            // fires.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
