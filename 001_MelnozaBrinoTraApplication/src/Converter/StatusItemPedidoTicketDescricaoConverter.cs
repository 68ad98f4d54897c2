namespace Melnoza.BrinoTra.Application.Converter
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public partial class StatusItemPedidoTicketDescricaoConverter : IValueConverter
    {
        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
