using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// The app's card frame; a platform renderer draws its border and shadow.
    /// </summary>
    public class ExtFrame : Frame
    {
    }
}
