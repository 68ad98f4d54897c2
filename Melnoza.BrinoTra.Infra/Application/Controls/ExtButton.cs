/*
 * Maps the app's own image-orientation setting onto the button's ContentLayout. Only a change of
 * IOSImageOrientation rebuilds the layout, and the spacing already set on the button is kept. Left
 * at its default, ImageToLeft, the property never fires its callback, so the button keeps whatever
 * ContentLayout it had.
 */
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    public class ExtButton : Button
    {
        /// <summary>
        /// Where the image stands beside the text; it sets the button's ContentLayout.
        /// </summary>
        public static readonly BindableProperty IOSImageOrientationProperty = BindableProperty.Create(
            nameof(IOSImageOrientation), typeof(ControlsEnums.ImageOrientationEnum), typeof(ExtButton),
            ControlsEnums.ImageOrientationEnum.ImageToLeft, propertyChanged: OnImageOrientationChanged);

        /// <summary>
        /// Set through SetValue so that bindings and styles also reach OnImageOrientationChanged.
        /// </summary>
        public ControlsEnums.ImageOrientationEnum IOSImageOrientation
        {
            get => (ControlsEnums.ImageOrientationEnum)GetValue(IOSImageOrientationProperty);
            set => SetValue(IOSImageOrientationProperty, value);
        }

        /// <summary>
        /// Runs only when the new value differs from the old one, so setting the current value
        /// again does nothing.
        /// </summary>
        private static void OnImageOrientationChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (ExtButton)bindable;
            ButtonContentLayout.ImagePosition position;
            switch ((ControlsEnums.ImageOrientationEnum)newValue)
            {
                case ControlsEnums.ImageOrientationEnum.ImageOnTop:
                    position = ButtonContentLayout.ImagePosition.Top;
                    break;
                case ControlsEnums.ImageOrientationEnum.ImageToRight:
                    position = ButtonContentLayout.ImagePosition.Right;
                    break;
                case ControlsEnums.ImageOrientationEnum.ImageOnBottom:
                    position = ButtonContentLayout.ImagePosition.Bottom;
                    break;
                // ImageToLeft, and any value outside the enum (e.g. a cast 7), falls back to Left.
                default:
                    position = ButtonContentLayout.ImagePosition.Left;
                    break;
            }
            // ContentLayout cannot be edited in place, so a new one is built from the chosen
            // position and the old Spacing.
            button.ContentLayout = new ButtonContentLayout(position, button.ContentLayout.Spacing);
        }
    }
}
