using System;
using System.Collections.Generic;
using System.IO;

namespace Melnoza.BrinoTra.Phone
{
    /// <summary>
    /// How the phone is started. The command line sets the same fields (see Usage).
    /// </summary>
    public class PhoneOptions
    {
        public const string Usage =
@"usage: dotnet run --project stubs/phone -- [options] [< commands.txt]
  --build B        the build string IAppVersion.GetBuild() returns (default 1.0.0.3): its
                   next-to-last part names the variant (0 Ônibus, 1 Barcas, 2 Recadastramento
                   Estudantil) and its last digit the environment (1 Dev, 2 Homol, 3 Prod)
  --version V      the version IAppVersion.GetAppVersion() returns (default 1.0)
  --url URL        the company API's base URL (sets MELNOZA_URL_BASE; default: the variable,
                   else http://127.0.0.1:5080)
  --data DIR       the phone's data folder, in place of the user's (XDG_DATA_HOME, else
                   ~/.local/share); the app keeps its settings and database in
                   DIR/Melnoza.BrinoTra
  --reset          wipe the app's data (DIR/Melnoza.BrinoTra) first: a newly installed app
  --culture NAME   the phone's language and formats (default pt-BR)
  --nfc on|off|absent   NFC on, off (until opened in settings) or no card emulation (default on)
  --settle MS      how long the app must be quiet before a screen is printed (default 150)
  --net-log        report every HTTP request and its answer
  --echo / --no-echo   echo each command read (default: echo when input is not a terminal)";

        public string Build { get; set; } = "1.0.0.3";

        public string Version { get; set; } = "1.0";

        /// <summary>
        /// Null: MELNOZA_URL_BASE as it is (else the Infra's default).
        /// </summary>
        public string UrlBase { get; set; }

        /// <summary>
        /// Null: the user's data folder as the process finds it.
        /// </summary>
        public string DataFolder { get; set; }

        public bool Reset { get; set; }

        /// <summary>
        /// The phone's locale: number, date and currency formats (a Brazilian phone's by default).
        /// </summary>
        public string Culture { get; set; } = "pt-BR";

        public string Nfc { get; set; } = "on";

        public int SettleMilliseconds { get; set; } = 150;

        /// <summary>
        /// The longest a step waits for the app to settle before the screen is printed anyway.
        /// </summary>
        public int MaxSettleMilliseconds { get; set; } = 30000;

        /// <summary>
        /// A Task.Delay begun less than this long ago is waited for before a screen is printed
        /// (short pauses the app makes before navigating); longer ones need "wait".
        /// </summary>
        public int DelayHorizonMilliseconds { get; set; } = 2500;

        public bool NetLog { get; set; }

        /// <summary>
        /// Null: echo when stdin is redirected.
        /// </summary>
        public bool? Echo { get; set; }

        public static PhoneOptions Parse(IList<string> args)
        {
            var options = new PhoneOptions();
            for (int i = 0; i < args.Count; i++)
            {
                string arg = args[i];
                string Next()
                {
                    if (i + 1 >= args.Count)
                    {
                        throw new ArgumentException($"{arg} needs a value");
                    }
                    return args[++i];
                }

                switch (arg)
                {
                    case "--build":
                        options.Build = Next();
                        break;
                    case "--version":
                        options.Version = Next();
                        break;
                    case "--url":
                        options.UrlBase = Next();
                        break;
                    case "--data":
                        options.DataFolder = Path.GetFullPath(Next());
                        break;
                    case "--reset":
                        options.Reset = true;
                        break;
                    case "--culture":
                        options.Culture = Next();
                        break;
                    case "--nfc":
                        options.Nfc = Next();
                        if (options.Nfc != "on" && options.Nfc != "off" && options.Nfc != "absent")
                        {
                            throw new ArgumentException("--nfc takes on, off or absent");
                        }
                        break;
                    case "--settle":
                        options.SettleMilliseconds = int.Parse(Next());
                        break;
                    case "--net-log":
                        options.NetLog = true;
                        break;
                    case "--echo":
                        options.Echo = true;
                        break;
                    case "--no-echo":
                        options.Echo = false;
                        break;
                    default:
                        throw new ArgumentException($"unknown option {arg}");
                }
            }
            return options;
        }
    }
}
