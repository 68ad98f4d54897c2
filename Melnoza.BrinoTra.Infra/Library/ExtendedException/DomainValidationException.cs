/*
 * AppException subtype with no members of its own; a catch of AppException still catches it, while
 * callers may single it out.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Library.ExtendedException
{
    public class DomainValidationException : AppException
    {
        public DomainValidationException(string message) : base(message)
        {
        }

        public DomainValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
