/*
 * Base exception for the app's own errors, built from a message and optionally the exception that
 * caused it.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Library.ExtendedException
{
    public class AppException : Exception
    {
        public AppException(string message) : base(message)
        {
        }

        public AppException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
