/*
 * Base for disposable types: subclasses release their members in DisposePrivateMembers, which
 * Dispose skips once an earlier run has completed.
 */
using System;

namespace Melnoza.BrinoTra.Infra.Library.GarbageCollector
{
    public abstract class DisposableObject : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (!_disposed)
            {
                DisposePrivateMembers();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposePrivateMembers()
        {
        }
    }
}
