/*
 * AppException subtype with no extra members; only its type separates it from other app errors.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Library.ExtendedException
{
    public class RestException : AppException
    {
        public RestException(string message) : base(message)
        {
        }

        public RestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
