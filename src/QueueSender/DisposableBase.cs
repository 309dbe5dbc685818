/*
 * Base class for the dispose pattern. Subclasses override OnDispose, which runs once and only
 * through Dispose(); the finalizer path skips it because other managed objects may already have
 * been finalized.
 */
using System;

namespace QueueSender
{
    public abstract class DisposableBase : IDisposable
    {
        protected bool m_disposed;

        protected DisposableBase()
        {
        }

        ~DisposableBase()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, nothing is left for the finalizer to do.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Dispose methods.

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    OnDispose();
                }
                m_disposed = true;
            }
        }

        protected virtual void OnDispose()
        {
        }

        #endregion
    }
}
