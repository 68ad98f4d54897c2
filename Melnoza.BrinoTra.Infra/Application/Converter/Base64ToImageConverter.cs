/*
 * Turns Base64 text, with or without a data-URI prefix, into an ImageSource.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// An image sent as Base64 text (a "data:image/...;base64," prefix is allowed) as an
    /// ImageSource; null for empty text.
    /// </summary>
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a string, or is blank, gives null, so no image is shown.
            if (!(value is string text) || string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // The prefix is cut only when the text starts with "data:". For
            // "data:image/png;base64,AAAA" only "AAAA" is decoded.
            int comma = text.IndexOf(',');
            if (text.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0)
            {
                text = text.Substring(comma + 1);
            }

            // Text that is not valid Base64 throws FormatException here.
            byte[] bytes = System.Convert.FromBase64String(text);
            // The lambda opens a new stream each time, so the image can be loaded more than once.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
