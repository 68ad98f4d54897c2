/*
 * Builds a ferry ticket's product description from its scheduled-time and rescheduling flags.
 * Non-ferry tickets, null or other bound types, and flag combinations that match no branch all
 * give an empty string.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class TipoItemPedidoTicketDescricaoConverter : IValueConverter
    {
        #region "Metodos"
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string descricao = string.Empty;
            if (value == null)
            {
                return descricao;  
            }

            PedidoTicketBarcasDTO ticket = value as PedidoTicketBarcasDTO;
            if (ticket == null)
            {
                return string.Empty;
            }

            // The first two branches accept only original bookings. A vehicle booking that is also
            // a reschedule skips to the third branch, which adds a suffix.
            if (ticket.IsBarcas && ticket.IsHoraMarcadaVeiculo && !ticket.IsReagendamentoHMVeiculo)
            {
                return ProdutoBarcasEnum.HoraMarcadaVeiculo.Description;
            }
            else if (ticket.IsBarcas && ticket.IsHoraMarcadaPedestre && !ticket.IsReagendamentoHMPedestre)
            {
                return ProdutoBarcasEnum.HoraMarcadaPedestre.Description;
            }
            else if (ticket.IsBarcas && ticket.IsReagendamentoHMVeiculo)
            {
                // Reagendado is checked before ReagendadoNovamente, so a ticket with both flags
                // gets the shorter suffix. With neither flag set, control reaches the empty
                // return.
                if (ticket.Reagendado)
                {
                    return ProdutoBarcasEnum.HoraMarcadaVeiculo.Description + " - Reagendado";
                }
                else if(ticket.ReagendadoNovamente)
                {
                    return ProdutoBarcasEnum.HoraMarcadaVeiculo.Description + " - Reagendado Novamente";
                }
            }
            else if (ticket.IsBarcas && ticket.IsReagendamentoHMPedestre)
            {
                // Pedestrian reschedules get the plain pedestrian description with no suffix.
                return ProdutoBarcasEnum.HoraMarcadaPedestre.Description;
            }

            return descricao;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
