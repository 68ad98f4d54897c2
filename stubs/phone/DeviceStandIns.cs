/*
 * Routes the device plugins' static entry points through the shell: Wire installs one media object
 * as both camera and file picker, plus fingerprint and clipboard objects, and turns launcher and
 * e-mail calls into reports, while Unwire clears only those two hooks. Camera, gallery and picker
 * calls add a dialog to the host whose typed path, checked by ExistingFile, completes the returned
 * task.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Clipboard;
using Plugin.Clipboard.Abstractions;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// Answers the library stand-ins' device points through the shell: the camera, the gallery
    /// and the file picker show a dialog where a file path typed stands for the photo or the
    /// document; the fingerprint prompt is answered recognised / not; the clipboard, the launcher
    /// and the e-mail app are reported as text.
    /// </summary>
    internal static class DeviceStandIns
    {
        public static void Wire(PhoneHost host)
        {
            var media = new PhoneMedia(host);
            CrossMedia.Current = media;
            CrossFilePicker.Current = media;
            CrossFingerprint.Current = new PhoneFingerprint(host);
            CrossClipboard.Current = new PhoneClipboard(host);
            Launcher.Opening = uri =>
            {
                host.Report($"device: opens {uri} in another app");
                return Task.CompletedTask;
            };
            Email.Composing = message =>
            {
                string to = message.To == null ? "" : string.Join(", ", message.To);
                host.Report($"device: the e-mail app opens a message to {to}, subject \"{message.Subject}\": {message.Body}");
                return Task.CompletedTask;
            };
        }

        public static void Unwire(PhoneHost host)
        {
            Launcher.Opening = null;
            Email.Composing = null;
        }

        /// <summary>
        /// A path the user typed, checked: the file must exist.
        /// </summary>
        public static string ExistingFile(string text)
        {
            string path = text.Trim().Trim('"');
            if (path.StartsWith("~/"))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), path.Substring(2));
            }
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                throw new ShellException($"there is no file {path}");
            }
            return path;
        }
    }

    /// <summary>
    /// Camera, gallery and document picker: each asks the shell for a file.
    /// </summary>
    internal sealed class PhoneMedia : IMedia, IFilePicker
    {
        private readonly PhoneHost _host;
        private int _photos;

        public PhoneMedia(PhoneHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Always true, whatever the machine has, unlike Plugin.Media, where camera availability
        /// depends on the device.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string camera = options?.DefaultCamera == CameraDevice.Front ? "front camera" : "camera";
            return Ask("camera", $"the {camera} is open", path => new MediaFile(Keep(path, options?.Name)));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Ask("gallery", "the photo gallery is open", path => new MediaFile(Keep(path, null)));
        }

        public Task<FileData> PickFile()
        {
            return Ask("file", "the document picker is open", path => new FileData(path));
        }

        private Task<T> Ask<T>(string kind, string line, Func<string, T> make) where T : class
        {
            var dialog = new DevicePromptDialog<T>(
                kind,
                null,
                new[] { line },
                new[] { ("Cancelar", (T)null) },
                null,
                text => make(DeviceStandIns.ExistingFile(text)),
                "answer PATH: the file at PATH is the " + (kind == "file" ? "document" : "photo"));
            _host.AddDialog(dialog);
            return dialog.Result.Task;
        }

        /// <summary>
        /// The camera keeps its photo in the app's folder: a copy of the file given.
        /// </summary>
        private string Keep(string path, string name)
        {
            string folder = Path.Combine(_host.AppDataFolder, "Pictures");
            Directory.CreateDirectory(folder);
            int number = Interlocked.Increment(ref _photos);
            string fileName = string.IsNullOrEmpty(name) ? $"photo_{number}" : Path.GetFileName(name);
            if (!Path.HasExtension(fileName))
            {
                fileName += Path.GetExtension(path);
            }
            string target = Path.Combine(folder, fileName);
            File.Copy(path, target, true);
            return target;
        }
    }

    internal sealed class PhoneFingerprint : IFingerprint
    {
        private readonly PhoneHost _host;

        public PhoneFingerprint(PhoneHost host)
        {
            _host = host;
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            var recognised = new FingerprintAuthenticationResult { Authenticated = true };
            var refused = new FingerprintAuthenticationResult { Authenticated = false };
            var buttons = new[]
            {
                ("finger recognised", recognised),
                ("finger not recognised", refused),
                ("Cancelar", refused)
            };
            var dialog = new DevicePromptDialog<FingerprintAuthenticationResult>(
                "fingerprint",
                authRequestConfig?.Title,
                new[] { authRequestConfig?.Reason }.Where(s => !string.IsNullOrEmpty(s)).ToArray(),
                buttons,
                refused,
                null,
                "yes: the finger is recognised; no or back: it is not");
            _host.AddDialog(dialog);
            return dialog.Result.Task;
        }
    }

    internal sealed class PhoneClipboard : IClipboard
    {
        private readonly PhoneHost _host;

        public PhoneClipboard(PhoneHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Only reports the text and stores nothing, unlike the platform clipboard, which keeps it
        /// for later reads.
        /// </summary>
        public void SetText(string text)
        {
            _host.Report($"device: copied to the clipboard: \"{text}\"");
        }
    }
}
