namespace Melnoza.BrinoTra.Application.Converter
{
    using Melnoza.BrinoTra.Domain.Entity.Services.v1.TicketData;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using Xamarin.Forms;

    public class MeusTicketsBarcasValorConverter : IValueConverter
    {
        /// <summary>Method to convert value</summary>
        /// <returns>
        /// Returns the fare of the first ticket in the list
        /// if not a list, returns same value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ObservableCollection<TicketBarcasMeusTicketsOutputArgs> )
            {
                return (value as ObservableCollection<TicketBarcasMeusTicketsOutputArgs> ?? default)[0].TarifaTransporte;
            }
            return value;
        }

        /// <summary>Method to convert back to source value type</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
