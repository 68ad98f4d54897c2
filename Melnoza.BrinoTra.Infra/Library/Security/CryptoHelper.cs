using System;
using System.Security.Cryptography;
using System.Text;

namespace Melnoza.BrinoTra.Infra.Library.Security
{
    public static class CryptoHelper
    {
        public static byte[] SHA256(string text)
        {
            return System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text));
        }

        public static string SHA256Hex(string text)
        {
            return Convert.ToHexString(SHA256(text)).ToLowerInvariant();
        }

        /// <summary>
        /// AES-128 in CBC mode with PKCS7 padding; the first 16 bytes of data are the IV, the
        /// rest the cipher text. Returns the UTF-8 plain text.
        /// </summary>
        public static string DecryptAES128(byte[] data, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), iv, PaddingMode.PKCS7));
            }
        }
    }
}
