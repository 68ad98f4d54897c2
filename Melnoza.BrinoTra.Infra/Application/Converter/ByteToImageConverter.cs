using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Converter
{
    /// <summary>
    /// Image bytes (a photo taken or a document attached) as an ImageSource; null for none.
    /// </summary>
    public class ByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes) || bytes.Length == 0)
            {
                return null;
            }
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
