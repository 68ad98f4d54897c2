using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IDevice
    {
        void SetStatusBarColor(Color color);

        /// <summary>
        /// Sends the app to the background, as the home button does.
        /// </summary>
        void MinimizeApp();

        /// <summary>
        /// The safe-area insets of the screen, left/right and top/bottom.
        /// </summary>
        double GetHorizontalPadding();

        double GetVerticalPadding();

        string GetUserAgent();
    }
}
