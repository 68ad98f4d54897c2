// Stand-in for Plugin.Media's IMedia (Xam.Plugin.Media, which NuGet here doesn't serve): what
// Infra's MediaHelper asks of the camera and the gallery.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        /// <summary>
        /// The photo taken, or null when the user cancels.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>
        /// The photo picked from the gallery, or null when the user cancels.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}
