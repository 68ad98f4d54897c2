// Stand-in for Xfx.Controls' XfxEntry (Xfx.Controls, which NuGet here doesn't serve): an Entry
// with the error text shown under it, as the app's forms set it.
using Xamarin.Forms;

namespace Xfx
{
    public class XfxEntry : Entry
    {
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(XfxEntry), null);

        public static readonly BindableProperty ErrorDisplayProperty = BindableProperty.Create(
            nameof(ErrorDisplay), typeof(ErrorDisplay), typeof(XfxEntry), ErrorDisplay.Underline);

        /// <summary>
        /// The validation message for the text; empty when the text is fine.
        /// </summary>
        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public ErrorDisplay ErrorDisplay
        {
            get => (ErrorDisplay)GetValue(ErrorDisplayProperty);
            set => SetValue(ErrorDisplayProperty, value);
        }
    }
}
