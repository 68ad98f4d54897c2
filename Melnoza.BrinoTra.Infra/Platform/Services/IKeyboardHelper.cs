/*
 * Contract with a single member that hides the on-screen keyboard.
 */
namespace Melnoza.BrinoTra.Infra.Platform.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
