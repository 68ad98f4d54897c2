using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.Backend;

namespace Melnoza.BrinoTra.Tests.App
{
    /// <summary>
    /// The app started on the phone stand-in against the backend stand-in, newly installed, as a
    /// user starts it; and logged in through its own pages.
    /// </summary>
    internal static class AppSession
    {
        public const string Onibus = "1.0.0.3";
        public const string Barcas = "1.0.1.3";
        public const string RecadastramentoEstudantil = "1.0.2.3";

        public static PhoneHost Start(string build = Onibus)
        {
            return PhoneHost.Start(new PhoneOptions { UrlBase = BackendServer.Url, Build = build, Reset = true });
        }

        public static PhoneHost LoggedIn(string email, string senha, string praca, string build = Onibus)
        {
            var phone = Start(build);
            phone.Run("tap Selecione");
            phone.Run($"pick {praca}");
            phone.Run($"type \"E-mail\" {email}");
            phone.Run($"type Senha {senha}");
            phone.Run("tap Entrar");
            // The offer to keep the password for biometric login.
            phone.Run("não");
            return phone;
        }
    }
}
