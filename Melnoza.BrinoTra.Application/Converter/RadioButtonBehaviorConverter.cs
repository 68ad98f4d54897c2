using System;
using System.Globalization;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.Converter
{
    /// <summary>
    /// The radio button image of a list item: "button_on.png" when it is the selected one
    /// (Selecionado), "button_off.png" otherwise.
    /// </summary>
    public class RadioButtonBehaviorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool selecionado && selecionado)
                return "button_on.png";

            return "button_off.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
