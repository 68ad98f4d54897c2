using System;
using System.Security.Cryptography;
using System.Text;

namespace Melnoza.BrinoTra.Infra.Library.Security.TOTP
{
    public static class TOTPHelper
    {
        /// <summary>
        /// Time-based PIN (RFC 6238, HMAC-SHA1 over the UTF-8 secret): the counter is the Unix time
        /// divided by period seconds, and the truncated value is zero-padded to digits digits.
        /// </summary>
        public static string GenerateNewPIN(string secret, int digits, int period)
        {
            return GenerateNewPIN(secret, digits, period, DateTimeOffset.UtcNow);
        }

        public static string GenerateNewPIN(string secret, int digits, int period, DateTimeOffset time)
        {
            long counter = time.ToUnixTimeSeconds() / period;
            byte[] message = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(message);
            }
            byte[] hash = HMACSHA1.HashData(Encoding.UTF8.GetBytes(secret), message);
            int offset = hash[hash.Length - 1] & 0x0F;
            long code = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            long modulo = (long)Math.Pow(10, Math.Min(digits, 18));
            return (code % modulo).ToString().PadLeft(digits, '0');
        }
    }
}
