/*
 * Picks the single label shown for an ExtratoUsuarioDTO: its pontoVendaId when one is set,
 * otherwise its linha. Convert and ConvertBack are explicit interface implementations, so they can
 * be called only through an IValueConverter reference, which is how the binding engine calls them.
 */
using System;
using System.Globalization;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
	public class LinhaExtratoConverter : IValueConverter
	{
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return string.Empty;
            }
            string txtInformacao = null;

            ExtratoUsuarioDTO extrato = value as ExtratoUsuarioDTO;
            if(extrato == null)
            {
                return string.Empty;
            }

            // A pontoVendaId of zero or below counts as unset. For example, 12 gives "Ponto de
            // Venda: 12", while 0 falls through to the "Linha: ..." text.
            if(extrato.pontoVendaId > 0)
            {
                txtInformacao = string.Format("Ponto de Venda: {0}", extrato.pontoVendaId);
            }
            else
            {
                txtInformacao = string.Format("Linha: {0}", extrato.linha);
            }            

            return txtInformacao;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
