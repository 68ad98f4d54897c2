// Stand-in for Plugin.Media's photo options (Xam.Plugin.Media, which NuGet here doesn't serve):
// the settings the app gives the camera (StoreCameraMediaOptions) and the gallery
// (PickMediaOptions). PhotoSize.Custom scales to CustomPhotoSize percent; CompressionQuality is
// a JPEG quality from 0 to 100.
namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Large,
        Custom
    }

    public enum CameraDevice
    {
        Front
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }

        public bool AllowCropping { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int CustomPhotoSize { get; set; } = 100;

        public int CompressionQuality { get; set; } = 100;

        public CameraDevice DefaultCamera { get; set; }

        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CustomPhotoSize { get; set; } = 100;

        public int CompressionQuality { get; set; } = 100;
    }
}
