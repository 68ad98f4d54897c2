/*
 * Declares the bindable properties the search bar reads: placeholder, command, and two iOS colors.
 * The page only stores these values; nothing in this class reads them.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// A page with a search field in its navigation bar (drawn by the iOS renderer): the field
    /// shows SearchPlaceHolder and runs SearchCommand with its text.
    /// </summary>
    public class SearchPage : ContentPage
    {
        /// <summary>
        /// Every property here uses the default OneWay mode, so the page never writes back to the
        /// view model.
        /// </summary>
        public static readonly BindableProperty SearchPlaceHolderProperty = BindableProperty.Create(
            nameof(SearchPlaceHolder), typeof(string), typeof(SearchPage), null);

        /// <summary>
        /// Null when unset.
        /// </summary>
        public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(
            nameof(SearchCommand), typeof(ICommand), typeof(SearchPage), null);

        /// <summary>
        /// Color.Default is the value until a color is set.
        /// </summary>
        public static readonly BindableProperty IOSSearchTextColorProperty = BindableProperty.Create(
            nameof(IOSSearchTextColor), typeof(Color), typeof(SearchPage), Color.Default);

        /// <summary>
        /// Color.Default is the value until a color is set, as for the text color.
        /// </summary>
        public static readonly BindableProperty IOSSearchBackgroundColorProperty = BindableProperty.Create(
            nameof(IOSSearchBackgroundColor), typeof(Color), typeof(SearchPage), Color.Default);

        public string SearchPlaceHolder
        {
            get => (string)GetValue(SearchPlaceHolderProperty);
            set => SetValue(SearchPlaceHolderProperty, value);
        }

        public ICommand SearchCommand
        {
            get => (ICommand)GetValue(SearchCommandProperty);
            set => SetValue(SearchCommandProperty, value);
        }

        public Color IOSSearchTextColor
        {
            get => (Color)GetValue(IOSSearchTextColorProperty);
            set => SetValue(IOSSearchTextColorProperty, value);
        }

        public Color IOSSearchBackgroundColor
        {
            get => (Color)GetValue(IOSSearchBackgroundColorProperty);
            set => SetValue(IOSSearchBackgroundColorProperty, value);
        }
    }
}
