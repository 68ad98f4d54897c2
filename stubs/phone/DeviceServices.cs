using System;
using System.IO;
using System.Text;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Async;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// The device-side services a phone's head project registers, in plain form: what the
    /// phone would do is reported to the shell as text.
    /// </summary>
    public class PhoneDevice : IDevice
    {
        private readonly PhoneHost _host;

        public PhoneDevice(PhoneHost host)
        {
            _host = host;
        }

        public void SetStatusBarColor(Color color)
        {
            _host.Report($"device: status bar colour {color.ToHex()}");
        }

        public void MinimizeApp()
        {
            _host.Minimize();
        }

        public double GetHorizontalPadding()
        {
            return 0;
        }

        public double GetVerticalPadding()
        {
            return 0;
        }

        public string GetUserAgent()
        {
            return "Mozilla/5.0 (Linux; Android 10; Melnoza phone stand-in) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Mobile Safari/537.36";
        }
    }

    /// <summary>
    /// The version and build the host was started with (--version, --build): the build names
    /// the variant and the environment as App.LoadAppVersion reads them.
    /// </summary>
    public class PhoneAppVersion : IAppVersion
    {
        private readonly string _version;
        private readonly string _build;

        public PhoneAppVersion(string version, string build)
        {
            _version = version;
            _build = build;
        }

        public string GetAppVersion()
        {
            return _version;
        }

        public string GetBuild()
        {
            return _build;
        }
    }

    /// <summary>
    /// The app's database: a SQLite file in the phone's data folder.
    /// </summary>
    public class PhoneSQLite : ISQLite
    {
        private readonly string _path;

        public PhoneSQLite(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            _path = Path.Combine(dataFolder, "melnoza.db3");
        }

        public string DatabasePath => _path;

        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(_path);
        }

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            return new SQLiteAsyncConnection(_path);
        }
    }

    /// <summary>
    /// Hides the on-screen keyboard: the focused field loses focus, as the phone's helper does.
    /// </summary>
    public class PhoneKeyboardHelper : IKeyboardHelper
    {
        private readonly PhoneHost _host;

        public PhoneKeyboardHelper(PhoneHost host)
        {
            _host = host;
        }

        public void HideKeyboard()
        {
            _host.HideKeyboard();
        }
    }

    public class PhoneFacebookService : IFacebookService
    {
        private readonly PhoneHost _host;

        public PhoneFacebookService(PhoneHost host)
        {
            _host = host;
        }

        public void Logout()
        {
            _host.Report("device: signed out of Facebook");
        }
    }

    public class PhoneGoogleService : IGoogleService
    {
        private readonly PhoneHost _host;

        public PhoneGoogleService(PhoneHost host)
        {
            _host = host;
        }

        public void Logout()
        {
            _host.Report("device: signed out of Google");
        }
    }

    /// <summary>
    /// Adyen's client-side encryption. The stand-in encrypts nothing: it returns a token in the
    /// library's shape that carries no card number and no security code.
    /// </summary>
    public class PhoneAdyenService : IAdyenService
    {
        private readonly PhoneHost _host;

        public PhoneAdyenService(PhoneHost host)
        {
            _host = host;
        }

        public string GetEncryptedCreditCardData(string publicKey, string number, string holderName, string cvc, string expMonth, string expYear, DateTime generationTime)
        {
            string digits = number ?? string.Empty;
            string last4 = digits.Length > 4 ? digits.Substring(digits.Length - 4) : digits;
            _host.Report($"device: card ending {last4} encrypted for Adyen (stand-in token)");
            string json = JsonConvert.SerializeObject(new
            {
                holderName,
                last4,
                expiryMonth = expMonth,
                expiryYear = expYear,
                generationtime = generationTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
            });
            return "adyenjs_0_1_25$phone-stand-in$" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }
    }

    /// <summary>
    /// NFC: whether the phone can emulate a card (--nfc absent: no), whether NFC is on
    /// (--nfc off: not until the user opens the settings), and opening those settings.
    /// </summary>
    public class PhoneNFCService : INFCService
    {
        private readonly PhoneHost _host;
        private readonly bool _supported;
        private bool _enabled;

        public PhoneNFCService(PhoneHost host, string mode)
        {
            _host = host;
            _supported = mode != "absent";
            _enabled = mode == "on";
        }

        public bool IsHCESupported()
        {
            return _supported;
        }

        public bool IsNFCEnabled()
        {
            return _enabled;
        }

        public void EnableNFC()
        {
            _host.Report("device: NFC settings opened; the user turns NFC on");
            _enabled = _supported;
        }
    }

    /// <summary>
    /// Resolved by the ticket screen; no member of it is called.
    /// </summary>
    public class PhoneBarcodeServices : IBarcodeServices
    {
    }
}
