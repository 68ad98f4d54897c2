using System.Threading.Tasks;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace Melnoza.BrinoTra.Infra.Library.File
{
    /// <summary>
    /// The device's document picker through Plugin.FilePicker; a cancelled pick gives null.
    /// </summary>
    public static class FileHelper
    {
        public static Task<FileData> PickFileAsync()
        {
            return CrossFilePicker.Current.PickFile();
        }
    }
}
