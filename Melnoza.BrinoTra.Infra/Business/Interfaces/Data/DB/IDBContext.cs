/*
 * Declares a context type with no members beyond IDisposable's Dispose.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB
{
    public interface IDBContext : IDisposable
    {
    }
}
