// Stand-in for Android's Android.Media.ExifInterface (Mono.Android, which only an Android build
// has), as FotoViewModel uses it to mark a photo as upright before reading it: it reads no tags
// and writes nothing, since off Android the photo file is taken as it is.
namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        public ExifInterface(string filename)
        {
        }

        public void SetAttribute(string tag, string value)
        {
        }

        public void SaveAttributes()
        {
        }
    }
}
