/*
 * Feeds canned reply bodies from a local ReplyServer to the location REST service and checks how
 * replies are read: a success body becomes typed entries, while error codes or unparseable bodies
 * become a RestException with a message.
 */
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.Web.RestServices;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Data
{
    /// <summary>
    /// AsyncRestClient's reply parsing, through the REST service that first uses it.
    /// </summary>
    public class PracaRestServiceTests
    {
        [Fact]
        public async Task ReplyIsParsedWithNumbersAsStrings()
        {
            // Numeric fields arrive as JSON strings here, such as codigo "200" and id "3".
            using (var server = new ReplyServer("{\"codigo\":\"200\",\"pracas\":[{\"id\":\"3\",\"descricao\":\"Cidade\",\"host\":\"http://h\",\"raw\":\"cg==\"}]}"))
            {
                var pracas = await new PracaRestService().ListarPracas(server.Url, "123", "device");

                var praca = Assert.Single(pracas);
                // The string "3" must come back as the integer 3.
                Assert.Equal(3, praca.id);
                Assert.Equal("Cidade", praca.descricao);
                Assert.Equal("http://h", praca.host);
            }
        }

        [Fact]
        public async Task ErrorReplyGivesTheServersDescription()
        {
            // With codigo 400, the error's description becomes the exception message.
            using (var server = new ReplyServer("{\"codigo\":400,\"errors\":[{\"description\":\"PIN inválido\"}]}"))
            {
                var ex = await Assert.ThrowsAsync<RestException>(() => new PracaRestService().BuscarPraca(server.Url, "123", "device", 1));

                Assert.Equal("PIN inválido", ex.Message);
            }
        }

        [Fact]
        public async Task ErrorReplyWithoutErrorsGivesTheGenericError()
        {
            // An empty errors list leaves no description, so the generic message is used.
            using (var server = new ReplyServer("{\"codigo\":400,\"errors\":[]}"))
            {
                var ex = await Assert.ThrowsAsync<RestException>(() => new PracaRestService().BuscarPraca(server.Url, "123", "device", 1));

                Assert.Equal("Houve um problema, tente novamente.", ex.Message);
            }
        }

        [Fact]
        public async Task BodyThatDoesNotParseGivesTheGenericError()
        {
            // An HTML body is not JSON, and the failure surfaces as the same generic RestException
            // rather than as a parse error.
            using (var server = new ReplyServer("<html>erro</html>"))
            {
                var ex = await Assert.ThrowsAsync<RestException>(() => new PracaRestService().ListarPracas(server.Url, "123", "device"));

                Assert.Equal("Houve um problema, tente novamente.", ex.Message);
            }
        }
    }
}
