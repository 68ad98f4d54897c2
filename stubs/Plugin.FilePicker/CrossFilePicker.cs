// Stand-in for Plugin.FilePicker's CrossFilePicker (Xamarin.Plugin.FilePicker, which NuGet here
// doesn't serve): the device's document picker. The host (the phone's stand-in) sets Current;
// until it does, picking a file gives null (cancelled).
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; set; } = new SemSeletor();

        private class SemSeletor : IFilePicker
        {
            public Task<FileData> PickFile()
            {
                return Task.FromResult<FileData>(null);
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        /// <summary>
        /// The file picked, or null when the user cancels.
        /// </summary>
        Task<FileData> PickFile();
    }
}
