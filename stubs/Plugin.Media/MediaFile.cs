// Stand-in for Plugin.Media's MediaFile (Xam.Plugin.Media, which NuGet here doesn't serve): a
// photo kept in a file, read through GetStream.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }
}
