/*
 * Colors a bound ExtratoUsuarioDTO by its origem, compared with the Descricao of
 * StatusExtratoUsuarioEnum entries. It falls back to "#000000" for null input, another type or an
 * unknown origin.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// With no access modifier, the class is internal to its assembly.
    /// </summary>
    class StatusExtratoUsuarioColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var colorDefault = "#000000";

            if (value == null)
                return colorDefault;

            var extrato = value as ExtratoUsuarioDTO;

            if (extrato == null)
                return colorDefault;

            if (extrato.origem.Equals(StatusExtratoUsuarioEnum.BLOQUEIO_PASSAGEM.Descricao))
                return "#7e0000";

            if (extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_UTILIZACAO.Descricao))
                return "#f2830a";

            if (extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_RECARGA.Descricao))
                return "#134a9e";

            // This PDV case with tipoDebito.codigo 21 must stay above the general PDV check, or
            // such entries would get "#008000". Because && short-circuits, tipoDebito is read only
            // for PDV entries and must be non-null for them.
            if (extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_PDV.Descricao)
                && extrato.tipoDebito.codigo == 21)
                return "#7e0000";

            if (extrato.origem.Equals(StatusExtratoUsuarioEnum.EVENTO_PDV.Descricao))
                return "#008000";

            return colorDefault;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
