using System;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Infra.Platform.Tools
{
    public static class PlatformTools
    {
        /// <summary>
        /// True unless the device runs iOS newer than major.minor. The list pages show their own
        /// search bar when this is true; on newer iOS the SearchPage puts it in the navigation bar.
        /// </summary>
        public static bool CheckiOSSystemVersion(int major, int minor)
        {
            if (Device.RuntimePlatform != Device.iOS)
            {
                return true;
            }
            return Environment.OSVersion.Version <= new Version(major, minor);
        }
    }
}
