// Stand-in for Plugin.FilePicker's FileData (Xamarin.Plugin.FilePicker, which NuGet here doesn't
// serve): a picked document, kept in a file.
using System.IO;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FilePath { get; }

        public string FileName { get; }

        public byte[] DataArray => File.ReadAllBytes(FilePath);

        public Stream GetStream()
        {
            return File.OpenRead(FilePath);
        }
    }
}
