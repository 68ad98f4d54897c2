/*
 * Checks that praça keys encrypted by PracaUsuario.CifrarRaw for one uid are decrypted field by
 * field by a PracaCriptoServices built with that uid. It also checks that a service built with
 * another uid throws DomainValidationException with the generic access-failure message.
 */
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Infra
{
    public class PracaCriptoServicesTests
    {
        // The praça keys as the backend stand-in encrypts them for a user.
        private static string Encrypt(string uid) => PracaUsuario.CifrarRaw(new Praca { AuthToken = "tok", Authorization = "Basic abc", cred = "pw", user = "svc" }, uid);

        [Fact]
        public void RawKeysEncryptedForTheUserAreDecrypted()
        {
            // The raw field holds the keys as encrypted for "device-1", the same uid the service
            // is created with below.
            var praca = new PracaDTO { id = 2, raw = Encrypt("device-1") };

            var result = new PracaCriptoServices("device-1").DescriptografarChavePraca(praca);

            Assert.Equal("tok", result.RawDescriptografado.AuthToken);
            Assert.Equal("Basic abc", result.RawDescriptografado.Authorization);
            Assert.Equal("pw", result.RawDescriptografado.cred);
            Assert.Equal("svc", result.RawDescriptografado.user);
        }

        [Fact]
        public void KeysEncryptedForAnotherUserAreRefused()
        {
            var praca = new PracaDTO { id = 2, raw = Encrypt("device-2") };

            // The only difference from the test above is the uid used to encrypt, so the refusal
            // comes from that mismatch alone.
            var ex = Assert.Throws<DomainValidationException>(() => new PracaCriptoServices("device-1").DescriptografarChavePraca(praca));

            Assert.Equal("Ocorreu uma falha ao acessar os serviços, tente novamente.", ex.Message);
        }
    }
}
