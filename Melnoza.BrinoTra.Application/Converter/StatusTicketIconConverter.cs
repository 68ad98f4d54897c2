/*
 * Picks the image file name shown for a bound PedidoTicketBarcasDTO. The event status string is
 * checked first, so a SOLD or EXPIRED ticket gets its icon whatever the order status. REPAYED,
 * AWAIT_REPAY and USED yield an empty name. The order status decides only when ticketEventStatus
 * is null or holds another value, and there only served or rescheduled tickets can get an icon.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class StatusTicketIconConverter : IValueConverter
    {
        #region "Metodos"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            PedidoTicketBarcasDTO ticket = value as PedidoTicketBarcasDTO;
            if (ticket == null)
            {
                return string.Empty;
            }

            // Each event-status test repeats the null check so that a null ticketEventStatus falls
            // through to the order-status branch.
            if(ticket.ticketEventStatus != null && ticket.ticketEventStatus.Equals("SOLD"))
            {
                return "ic_utilizados.png";
            }
            else if (ticket.ticketEventStatus != null && ticket.ticketEventStatus.Equals("EXPIRED"))
            {
                return "ic_vencidos.png";
            }
            else if (ticket.ticketEventStatus != null && ticket.ticketEventStatus.Equals("REPAYED"))
            {
                return "";
            }
            else if (ticket.ticketEventStatus != null && ticket.ticketEventStatus.Equals("AWAIT_REPAY"))
            {
                return "";
            }
            else if (ticket.ticketEventStatus != null && ticket.ticketEventStatus.Equals("USED"))
            {
                return "";
            }
            else if (ticket.status.Equals(StatusPedidoTicketEnum.Atendido.CodigoIngles)
                || ticket.status.Equals(StatusPedidoTicketEnum.Reagendado.CodigoIngles)
                || ticket.status.Equals(StatusPedidoTicketEnum.ReagendadoNovamente.CodigoIngles))
            {

                // Served or rescheduled bus tickets use the same icon as sold ones, and this test
                // runs before the ferry checks.
                if(ticket.IsOnibus)
                {
                    return "ic_utilizados.png";
                }

                if (ticket.IsBarcas)
                {
                    // Vehicle is tested before pedestrian, so a ticket flagged as both gets the
                    // vehicle icon. Ferry tickets flagged as neither fall through to the empty
                    // name.
                    if (ticket.IsHoraMarcadaVeiculo || ticket.IsReagendamentoHMVeiculo)
                    {
                        return "ic_hora_marcada_veiculo.png";
                    }
                    else if (ticket.IsHoraMarcadaPedestre || ticket.IsReagendamentoHMPedestre)
                    {
                        return "ic_hora_marcada_ticket.png";
                    }
                }

            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding throws here.
            throw new NotImplementedException();
        }
        #endregion
    }
}
