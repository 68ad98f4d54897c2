// The phone's plain stand-in and the app's start. A phone's head project would call
// new App(new <Platform>IoCSetup()); this console program does that host's part and no more:
// it sets Xamarin.Forms up headless (PhonePlatform.cs), registers the device-side services
// (PhoneIoCSetup.cs, DeviceServices.cs, DeviceStandIns.cs), starts the real App and shows it as
// text: after every command it prints the current page and its elements, numbered, and any
// alert, action sheet, picker or popup; commands come from stdin (help lists them), so a run can
// be replayed from a file:
//     dotnet run --project stubs/phone -- --build 1.0.0.3 < commands.txt
// PhoneHost does the work; tests use it the same way.
using System;
using System.Text;

namespace Melnoza.BrinoTra.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            if (Array.Exists(args, a => a == "--help" || a == "-h"))
            {
                Console.WriteLine(PhoneOptions.Usage);
                Console.WriteLine();
                Console.Write(PhoneHost.Help);
                return 0;
            }

            PhoneOptions options;
            try
            {
                options = PhoneOptions.Parse(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(PhoneOptions.Usage);
                return 2;
            }

            bool piped = Console.IsInputRedirected;
            bool echo = options.Echo ?? piped;
            PhoneHost phone;
            try
            {
                phone = PhoneHost.Start(options);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("!! the app failed to start: " + ex);
                return 1;
            }
            using (PhoneHost host = phone)
            {
                Console.Write(host.StartScreen);
                if (!piped)
                {
                    Console.WriteLine("(help lists the commands)");
                }
                while (!host.QuitRequested)
                {
                    if (!piped)
                    {
                        Console.Write("> ");
                    }
                    string line = Console.ReadLine();
                    if (line == null)
                    {
                        Console.Write(host.Drain());
                        break;
                    }
                    if (echo)
                    {
                        Console.WriteLine("> " + line);
                    }
                    Console.Write(host.Run(line));
                }
            }
            return 0;
        }
    }
}
