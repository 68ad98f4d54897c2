/*
 * Builds the boarding text for a PedidoTicketBarcasDTO. Text is produced only when the ticket has
 * IsBarcas set and either IsHoraMarcadaVeiculo or IsHoraMarcadaPedestre set. It takes the first
 * trip's tripTime, passes it through the UTCToLocalTime extension and formats it as "Embarque em
 * dd/MM/yy às HH:mm". Every other input gives an empty string, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Linq;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class HoraMarcadaEmbarqueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string txtInformacao = string.Empty;

            // The 'as' cast sends a null value or any other type to the empty result instead of
            // throwing.
            PedidoTicketBarcasDTO ticket = value as PedidoTicketBarcasDTO;

            if (ticket == null)
            {
                return txtInformacao;
            }

            if (ticket.IsBarcas)
            {
                if (ticket.IsHoraMarcadaVeiculo || ticket.IsHoraMarcadaPedestre)
                {
                    // Only the first trip is read, so later trips in the list never change the
                    // text.
                    DateTime dtDataHoraBarca = ticket.trip.FirstOrDefault().tripTime.UTCToLocalTime(CultureInfo.CurrentCulture);

                    string strData = dtDataHoraBarca.ToString("dd/MM/yy", CultureInfo.CurrentCulture);
                    string strHora = dtDataHoraBarca.ToString("HH:mm", CultureInfo.CurrentCulture);                    

                    txtInformacao = string.Format($"Embarque em {strData} às {strHora}");

                }
            }

            return txtInformacao;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
