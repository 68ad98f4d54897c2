// Stand-in for FFImageLoading's CachedImage (Xamarin.FFImageLoading.Forms, which NuGet here
// doesn't serve): an Image; the app sets only Image's own properties (Source, Aspect, sizes).
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
