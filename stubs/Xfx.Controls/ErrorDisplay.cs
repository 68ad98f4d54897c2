// Stand-in for Xfx.Controls' ErrorDisplay (Xfx.Controls, which NuGet here doesn't serve): how
// XfxEntry shows ErrorText; the app uses Underline.
namespace Xfx
{
    public enum ErrorDisplay
    {
        Underline
    }
}
