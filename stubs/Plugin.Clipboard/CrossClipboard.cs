// Stand-in for Plugin.Clipboard's CrossClipboard (Xam.Plugins.Clipboard, which NuGet here doesn't
// serve): the device's clipboard. The host (the phone's stand-in) sets Current; until it does,
// there is no clipboard and copied text goes nowhere.
using Plugin.Clipboard.Abstractions;

namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static IClipboard Current { get; set; } = new SemClipboard();

        private class SemClipboard : IClipboard
        {
            public void SetText(string text)
            {
            }
        }
    }
}

namespace Plugin.Clipboard.Abstractions
{
    public interface IClipboard
    {
        void SetText(string text);
    }
}
