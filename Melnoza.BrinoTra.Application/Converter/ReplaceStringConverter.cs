/*
 * One-way converter that applies a single text substitution, taken from the converter parameter,
 * to the bound value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class ReplaceStringConverter : IValueConverter
    {
        /// <summary>Replaces in the text the pair given as parameter: "antigo|novo".</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var texto = value?.ToString() ?? string.Empty;
            var partes = parameter?.ToString().Split('|');

            // The text comes back unchanged when the parameter is null, does not split into
            // exactly two parts, or has an empty search part, which Replace rejects. For example,
            // "-|/" turns "01-02" into "01/02".
            if (partes == null || partes.Length != 2 || partes[0].Length == 0)
                return texto;

            return texto.Replace(partes[0], partes[1]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
