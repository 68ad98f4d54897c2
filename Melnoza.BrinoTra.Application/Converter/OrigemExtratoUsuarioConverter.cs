/*
 * Maps the origem text of an ExtratoUsuarioDTO to a short display alias. origem is checked in turn
 * against the Descricao of four StatusExtratoUsuarioEnum entries, and the first match returns that
 * entry's Alias. An origem that matches none of them is shown with the prefix "Evento: ". A null
 * value or one that is not an ExtratoUsuarioDTO gives an empty string, and ConvertBack always
 * throws.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class OrigemExtratoUsuarioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value == null)
            {
                return string.Empty;
            }

            ExtratoUsuarioDTO extrato = value as ExtratoUsuarioDTO;
            if(extrato == null)
            {
                return string.Empty;
            }

            // Matching uses origem's Equals against each Descricao. A new StatusExtratoUsuarioEnum
            // entry needs its own branch here, or it will be shown through the generic "Evento:
            // ..." text.
            if(extrato.origem.Equals(StatusExtratoUsuarioEnum.BLOQUEIO_PASSAGEM.Descricao))
            {
                return StatusExtratoUsuarioEnum.BLOQUEIO_PASSAGEM.Alias;
            }
            else if(extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_PDV.Descricao))
            {
                return StatusExtratoUsuarioEnum.EVENTO_PDV.Alias;
            }
            else if(extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_RECARGA.Descricao))
            {
                return StatusExtratoUsuarioEnum.EVENTO_RECARGA.Alias;
            }
            else if(extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_UTILIZACAO.Descricao))
            {
                return StatusExtratoUsuarioEnum.EVENTO_UTILIZACAO.Alias;
            }
            else
            {
                // For example, an origem of X that matches no Descricao returns "Evento: X".
                return string.Format("Evento: {0}", extrato.origem) ?? string.Empty;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
