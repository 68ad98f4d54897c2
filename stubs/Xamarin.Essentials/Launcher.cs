// Stand-in for Xamarin.Essentials' Launcher (the served package throws on this platform): opening
// an address in another app. The host (the phone's stand-in) sets Opening to report what would
// open; until it does, no app can open it and the task fails with NotSupportedException.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Func<Uri, Task> Opening { get; set; }

        public static Task OpenAsync(Uri uri)
        {
            return Opening != null
                ? Opening(uri)
                : Task.FromException(new NotSupportedException($"Nenhum aplicativo para abrir {uri}."));
        }
    }
}
