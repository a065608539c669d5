/*
 * Holds a named system mutex for the object's lifetime so that code in separate processes runs one
 * at a time. The constructor acquires the mutex, waiting up to a timeout, and Dispose releases it.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace RenriNor.Helper
{
    public class ProcessLock : IDisposable
    {
        #region variables globales

        private Mutex _globalMutex;

        private readonly bool _owned;

        bool _disposed;
        #endregion

        #region "initialisation et nettoyage des objets"

        public ProcessLock(TimeSpan timeToWait, string mutexName)
        {
            try
            {
                // With initiallyOwned true, _owned comes back true only when this call created the
                // mutex and so holds it at once.
                _globalMutex = new Mutex(true, mutexName, out _owned);
                // Otherwise the constructor waits; on timeout _owned stays false, and Dispose will
                // not release anything.
                if (!_owned) _owned = _globalMutex.WaitOne(timeToWait);
            }
            catch (AbandonedMutexException aex)
            {
                // An abandoned mutex is released straight away and _owned stays false, so this
                // lock does not hold it afterwards.
                if (aex.Mutex != null)
                    aex.Mutex.ReleaseMutex();
                else if (_globalMutex != null)
                    _globalMutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ProcessLock" /> class.
        /// </summary>
        ~ProcessLock()
        {
            // Called from the finalizer when Dispose was not; the mutex is not released here,
            // since the finalizer thread does not own it.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // ReleaseMutex throws when the calling thread does not own the mutex, so Dispose
                // should run on the thread that built the lock.
                if (_owned && disposing)
                    _globalMutex.ReleaseMutex();

                _globalMutex = null;
                _disposed = true;
            }
        }

        #endregion
    }
}
