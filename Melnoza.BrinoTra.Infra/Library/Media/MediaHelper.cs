using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Melnoza.BrinoTra.Infra.Library.Media
{
    /// <summary>
    /// The device's camera and gallery through Plugin.Media. A device without them gives an
    /// AppException with the message to show; a cancelled photo gives null.
    /// </summary>
    public static class MediaHelper
    {
        public static async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                throw new AppException("Câmera não disponível.");
            }

            return await CrossMedia.Current.TakePhotoAsync(options);
        }

        public static async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                throw new AppException("Galeria de fotos não disponível.");
            }

            return await CrossMedia.Current.PickPhotoAsync(options);
        }
    }
}
