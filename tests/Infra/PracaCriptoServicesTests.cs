using System;
using System.Security.Cryptography;
using System.Text;
using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Library.Security;
using Melnoza.BrinoTra.Infra.Library.Security.TOTP;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Infra
{
    public class PracaCriptoServicesTests
    {
        // The server side of the praça keys: the hourly PIN of the same secret, hashed, gives the
        // AES-128 key; the raw is the IV followed by the cipher text, in Base64.
        private static string Encrypt(string json, string secretWithUser)
        {
            string pin = TOTPHelper.GenerateNewPIN(CryptoHelper.SHA256Hex(secretWithUser), PracaCriptoServices.Digits, PracaCriptoServices.SecondsDecrypt);
            using (var aes = Aes.Create())
            {
                aes.Key = CryptoHelper.SHA256(pin).SubArray(0, 16);
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV, PaddingMode.PKCS7);
                byte[] raw = new byte[16 + cipher.Length];
                aes.IV.CopyTo(raw, 0);
                cipher.CopyTo(raw, 16);
                return Convert.ToBase64String(raw);
            }
        }

        private static string Secret => Encoding.UTF8.GetString(Convert.FromBase64String("UGxhY2Vob2xkZXI="));

        [Fact]
        public void RawKeysEncryptedForTheUserAreDecrypted()
        {
            var praca = new PracaDTO { id = 2, raw = Encrypt("{\"AuthToken\":\"tok\",\"Authorization\":\"Basic abc\",\"cred\":\"pw\",\"user\":\"svc\"}", Secret + "device-1") };

            var result = new PracaCriptoServices("device-1").DescriptografarChavePraca(praca);

            Assert.Equal("tok", result.RawDescriptografado.AuthToken);
            Assert.Equal("Basic abc", result.RawDescriptografado.Authorization);
            Assert.Equal("pw", result.RawDescriptografado.cred);
            Assert.Equal("svc", result.RawDescriptografado.user);
        }

        [Fact]
        public void KeysEncryptedForAnotherUserAreRefused()
        {
            var praca = new PracaDTO { id = 2, raw = Encrypt("{\"AuthToken\":\"tok\"}", Secret + "device-2") };

            var ex = Assert.Throws<DomainValidationException>(() => new PracaCriptoServices("device-1").DescriptografarChavePraca(praca));

            Assert.Equal("Ocorreu uma falha ao acessar os serviços, tente novamente.", ex.Message);
        }

        [Fact]
        public void AuthenticationPinHasTheConfiguredDigitsAndFollowsTheUser()
        {
            string pin = new PracaCriptoServices("device-1").GerarPINAutenticacao();

            Assert.Equal(PracaCriptoServices.Digits, pin.Length);
            Assert.Equal(TOTPHelper.GenerateNewPIN(CryptoHelper.SHA256Hex(Secret + "device-1"), PracaCriptoServices.Digits, PracaCriptoServices.SecondsEncrypt), pin);
        }
    }
}
