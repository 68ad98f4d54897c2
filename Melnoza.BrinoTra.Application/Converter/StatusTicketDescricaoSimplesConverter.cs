/*
 * Turns a bound PedidoTicketBarcasDTO into a short status text. Its status is compared with each
 * StatusPedidoTicketEnum entry's CodigoIngles, and the matching Descricao is returned. Served
 * tickets may also carry their expiry time. Null input, another bound type and unmatched statuses
 * all yield an empty string.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.Extensions;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusTicketDescricaoSimplesConverter : IValueConverter
    {
        #region "Metodos"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return string.Empty;
            }

            // The as cast sends any other bound type to the empty result instead of throwing.
            PedidoTicketBarcasDTO ticket = value as PedidoTicketBarcasDTO;
            if (ticket == null)
            {
                return string.Empty;
            }

            if (ticket.status.Equals(StatusPedidoTicketEnum.AguardandoPagamento.CodigoIngles))
            {
                return StatusPedidoTicketEnum.AguardandoPagamento.Descricao;
            }
            else if (ticket.status.Equals(StatusPedidoTicketEnum.AguardandoAtendimento.CodigoIngles))
            {
                return StatusPedidoTicketEnum.AguardandoAtendimento.Descricao;
            }
            else if (ticket.status.Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles) 
                || ticket.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles)
                || ticket.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles))
            {

                // Scheduled-time ferry tickets, vehicle or pedestrian, show only the served
                // description, with no expiry suffix, even when an expiry date exists.
                if (ticket.IsBarcas)
                {
                    if (ticket.IsHoraMarcadaVeiculo || ticket.IsHoraMarcadaPedestre)
                    {
                        return StatusPedidoTicketEnum.Atendido.Descricao ?? "";
                    }
                }

                // A served ticket with no expiry date and no scheduled-time match leaves this
                // branch and reaches the final empty return.
                if (ticket.ItemPedidoTicket.ticketExpirationDate != null)
                {
                    // The stored expiry passes through UTCToLocalTime before formatting, and the
                    // result reads as Descricao followed by "até" with the date and "às" with the
                    // hour.
                    DateTime expirationDate = ticket.ItemPedidoTicket.ticketExpirationDate.Value.UTCToLocalTime(CultureInfo.CurrentCulture);

                    string _date = expirationDate.ToString("dd/MM/yy", CultureInfo.CurrentCulture);
                    string _hour = expirationDate.ToString("HH:mm", CultureInfo.CurrentCulture);
                    return $"{StatusPedidoTicketEnum.Atendido.Descricao} até {_date} às {_hour}";
                }

            }
            else if (ticket.status.Equals(StatusPedidoTicketEnum.Cancelado.CodigoIngles))
            {
                return StatusPedidoTicketEnum.Cancelado.Descricao;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Convert is supported, so a two-way binding through this converter throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
