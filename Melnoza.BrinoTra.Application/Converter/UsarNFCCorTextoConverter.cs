/*
 * Chooses a hex text colour string for the NFC ticket-generation status. The Default and Awaiting
 * states share the Colorful value, Success maps to Green and Error to Red. Null or unlisted values
 * fall back to NomalColor.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Application.Converter
{
    public class UsarNFCCorTextoConverter : IValueConverter
    {
        #region "Cons"
        private const string NomalColor = "#000000";
        private const string Colorful = "#003399";
        private const string Green = "#33cc33";
        private const string Red = "#ff3333";
        #endregion

        #region "Metodos"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // NomalColor is the starting value and is returned unchanged when nothing is bound.
            string colorText = UsarNFCCorTextoConverter.NomalColor;
            if (value == null)
            {
                return colorText;
            }

            // The direct cast requires a boxed StatusGerarTicketNFCEnum or a value of its
            // underlying type; a string, for example, throws InvalidCastException.
            switch((StatusGerarTicketNFCEnum)value)
            {
                case StatusGerarTicketNFCEnum.Default:
                    colorText = UsarNFCCorTextoConverter.Colorful;
                    break;
                case StatusGerarTicketNFCEnum.Awaiting:
                    colorText = UsarNFCCorTextoConverter.Colorful;
                    break;
                case StatusGerarTicketNFCEnum.Success:
                    colorText = UsarNFCCorTextoConverter.Green;
                    break;
                case StatusGerarTicketNFCEnum.Error:
                    colorText = UsarNFCCorTextoConverter.Red;
                    break;
                // Reached by numeric values cast to the enum that match none of the four listed
                // members.
                default:
                    colorText = UsarNFCCorTextoConverter.NomalColor;
                    break;
            }

            return colorText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; ConvertBack throws.
            throw new NotImplementedException();

        }
        #endregion
    }

}
