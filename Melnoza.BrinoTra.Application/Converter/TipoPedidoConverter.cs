/*
 * Maps an order's tipoPedido code to its readable TipoPedidoEnum description. Because tipoPedido
 * is a string, each enum Codigo is turned into text with ToString before an ordinal == comparison,
 * and the first match wins. A code that matches none of the seven entries is shown as it is. A
 * null code or a non-PedidoDTO value gives an empty string.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class TipoPedidoConverter : IValueConverter
    {
        #region "Metodos"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return string.Empty;  
            }

            PedidoDTO pedidoDTO = value as PedidoDTO;
            if(pedidoDTO == null)
            {
                return string.Empty;
            }

            // For example, if Ticket.Codigo were 2, a tipoPedido of "2" would match, while " 2" or
            // "02" would not and would be returned unchanged.
            if (pedidoDTO.tipoPedido == TipoPedidoEnum.BloquearViaCartao.Codigo.ToString())
            {
                return TipoPedidoEnum.BloquearViaCartao.Descricao;
            }
            else if (pedidoDTO.tipoPedido == TipoPedidoEnum.Ticket.Codigo.ToString())
            {
                return TipoPedidoEnum.Ticket.Descricao;
            }
            else if(pedidoDTO.tipoPedido == TipoPedidoEnum.SegundaViaCartao.Codigo.ToString())
            {
                return TipoPedidoEnum.SegundaViaCartao.Descricao;
            }
            else if (pedidoDTO.tipoPedido == TipoPedidoEnum.PrimeriaViaCartao.Codigo.ToString())
            {
                return TipoPedidoEnum.PrimeriaViaCartao.Descricao;
            }
            else if (pedidoDTO.tipoPedido == TipoPedidoEnum.PrimeiraViaComRecarga.Codigo.ToString())
            {
                return TipoPedidoEnum.PrimeiraViaComRecarga.Descricao;
            }
            else if (pedidoDTO.tipoPedido == TipoPedidoEnum.RecargaCartao.Codigo.ToString())
            {
                return TipoPedidoEnum.RecargaCartao.Descricao;
            }
            else if (pedidoDTO.tipoPedido == TipoPedidoEnum.Ressarcimento.Codigo.ToString())
            {
                return TipoPedidoEnum.Ressarcimento.Descricao;
            }

            // An unknown code falls back to the raw string, so the view still shows it.
            return pedidoDTO.tipoPedido ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
