using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Application.Controls
{
    /// <summary>
    /// The app's picker; a platform renderer styles it.
    /// </summary>
    public class ExtPicker : Picker
    {
    }
}
