/*
 * Exercises the location services end to end against the local backend: listing and fetching with
 * a generated PIN, decrypting each entry's keys, and refusing a bad PIN with the server's message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Data.Web.RestServices;
using Melnoza.BrinoTra.Domain.Services;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Backend
{
    public class PracaEndToEndTests
    {
        [Fact]
        public async Task PracasAreListedAndTheirKeysDecrypted()
        {
            // A fresh device id per run; the same id is given to the crypto service and to each
            // request below.
            string uid = Guid.NewGuid().ToString();
            var cripto = new PracaCriptoServices(uid);
            var services = new PracaServices(new PracaRestService());

            var pracas = cripto.DescriptografarChavesPraca((await services.ListarPracas(BackendServer.Url, cripto.GerarPINAutenticacao(), uid)).ToList());

            Assert.True(pracas.Count >= 2);
            Assert.All(pracas, p => Assert.False(string.IsNullOrEmpty(p.RawDescriptografado.Authorization)));
            // A new PIN is generated for the lookup by id, which must return the same description
            // as the first listed entry.
            var praca = await services.BuscarPraca(BackendServer.Url, cripto.GerarPINAutenticacao(), uid, pracas.First().id);
            Assert.Equal(pracas.First().descricao, praca.descricao);
        }

        [Fact]
        public async Task AWrongPinIsRefusedWithTheServersMessage()
        {
            var ex = await Assert.ThrowsAsync<RestException>(() => new PracaServices(new PracaRestService()).ListarPracas(BackendServer.Url, "0000000000", Guid.NewGuid().ToString()));

            Assert.Contains("PIN", ex.Message);
        }
    }
}
