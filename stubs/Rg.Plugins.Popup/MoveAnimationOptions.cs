// Stand-in for Rg.Plugins.Popup's MoveAnimationOptions (Rg.Plugins.Popup, which NuGet here doesn't
// serve): where a popup comes from and goes to; the popups use Center.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center
    }
}
