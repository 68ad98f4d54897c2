/*
 * Logs in through the app's own pages with seeded credentials, then checks that the home page is
 * shown with the user's name on it.
 */
using Xunit;

namespace Melnoza.BrinoTra.Tests.App
{
    public class LoginTests
    {
        [Fact]
        public void UserLogsInAndReachesTheHomePage()
        {
            using (var phone = AppSession.LoggedIn("maria@exemplo.com.br", "senha123", "Região Metropolitana"))
            {
                Assert.Equal("InicioPage", phone.CurrentPage.GetType().Name);
                Assert.Contains("Maria Aparecida Souza", phone.Screen());
            }
        }
    }
}
