/*
 * Starts a newly installed app against an address the test expects to be unreachable, and checks
 * that the location page warns, offers a retry button, and warns again when that retry fails.
 */
using Melnoza.BrinoTra.Phone;
using Xunit;

namespace Melnoza.BrinoTra.Tests.App
{
    public class StartTests
    {
        [Fact]
        public void LocalidadeWarnsWhenTheBackendIsUnreachable()
        {
            using (var phone = PhoneHost.Start(new PhoneOptions { UrlBase = "http://127.0.0.1:9", Reset = true }))
            {
                Assert.Equal("LocalidadePage", phone.CurrentPage.GetType().Name);
                Assert.Contains("Não foi possível recuperar os dados, verifique a sua conexão com a internet.", phone.StartScreen);
                Assert.Contains("button \"Tentar novamente\"", phone.Run("ok"));
                Assert.Contains("Não foi possível recuperar os dados", phone.Run("tap Tentar novamente"));
            }
        }
    }
}
