/*
 * AppException subtype that adds no state, so its type alone lets a catch block tell it apart from
 * other app errors.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Library.ExtendedException
{
    public class InternetConnectionException : AppException
    {
        public InternetConnectionException(string message) : base(message)
        {
        }

        public InternetConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
