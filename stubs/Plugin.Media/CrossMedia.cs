// Stand-in for Plugin.Media's CrossMedia (Xam.Plugin.Media, which NuGet here doesn't serve): the
// device's camera and gallery. The host (the phone's stand-in) sets Current; until it does, the
// device has no camera and no gallery, and taking or picking a photo gives null (cancelled).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new SemMidia();

        private class SemMidia : IMedia
        {
            public bool IsCameraAvailable => false;

            public bool IsTakePhotoSupported => false;

            public bool IsPickPhotoSupported => false;

            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                return Task.FromResult<MediaFile>(null);
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                return Task.FromResult<MediaFile>(null);
            }
        }
    }
}
