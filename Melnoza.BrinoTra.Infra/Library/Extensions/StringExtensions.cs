/*
 * Turns text into bytes: a string's UTF-8 encoding, or a hexadecimal string decoded at two digits
 * per byte.
 */
using System;
using System.Text;

namespace Melnoza.BrinoTra.Infra.Library.Extensions
{
    public static class StringExtensions
    {
        public static byte[] ToByteArray(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        public static byte[] ConvertHexStringToByteArray(string hex)
        {
            return Convert.FromHexString(hex);
        }
    }
}
