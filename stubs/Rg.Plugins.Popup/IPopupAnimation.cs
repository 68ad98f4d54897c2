// Stand-in for Rg.Plugins.Popup's IPopupAnimation (Rg.Plugins.Popup, which NuGet here doesn't
// serve): the type of PopupPage.Animation.
namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupAnimation
    {
    }
}
