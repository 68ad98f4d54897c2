// Stand-in for Xamarin.Essentials' Email and EmailMessage (the served package throws on this
// platform): handing a message to the device's e-mail app. The host (the phone's stand-in) sets
// Composing to report the message; until it does, there is no e-mail app and ComposeAsync throws
// NotSupportedException, as the real one does on a device without one.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Email
    {
        public static Func<EmailMessage, Task> Composing { get; set; }

        public static Task ComposeAsync(EmailMessage message)
        {
            if (Composing == null)
            {
                throw new NotSupportedException("Nenhum aplicativo de e-mail.");
            }
            return Composing(message);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }
}
