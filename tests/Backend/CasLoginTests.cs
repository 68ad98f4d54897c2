/*
 * Calls the parameters request of the operational-registration REST service against the local
 * backend, whose CAS path it logs in through first, once with the right password and once with a
 * wrong one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Data.Web.RestServices;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Backend
{
    /// <summary>
    /// The CAS login of MelnozaCasRestService, through the "cadastros operacionais" service
    /// that the ferry jobs use.
    /// </summary>
    public class CasLoginTests
    {
        private static string Cas => BackendServer.Url + "/cas";

        private static string CadastrosOperacionais => BackendServer.Url + "/cadastros-operacionais/1/";

        [Fact]
        public async Task ServiceAnswersAfterTheCasLogin()
        {
            // The CAS base and the service URL are passed separately; a single parameter set with
            // non-empty terms of use shows the call got through.
            var parametros = await new CadastrosOperacionaisRestService().ObterParametros("cas-barcas", "Cas-Barcas-2024", Cas, 1, CadastrosOperacionais);

            Assert.False(string.IsNullOrEmpty(parametros.Single().termoUso));
        }

        [Fact]
        public async Task AWrongPasswordGetsNoTicket()
        {
            // ThrowsAnyAsync accepts AppException or any subtype of it.
            await Assert.ThrowsAnyAsync<AppException>(() => new CadastrosOperacionaisRestService().ObterParametros("cas-barcas", "errada", Cas, 1, CadastrosOperacionais));
        }
    }
}
