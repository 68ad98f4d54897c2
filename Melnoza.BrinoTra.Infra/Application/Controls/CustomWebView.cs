using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// The web view of the terms pages; a platform renderer fits it to its content.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}
