/*
 * Hands out ProcessLock instances as IDisposable and fills in a default mutex name and a 60 second
 * wait when the caller gives none.
 */
using System;
using System.Threading;

namespace RenriNor.Helper
{
    public static class CrossProcessLockFactory
    {
        /// <summary>
        /// Every lock made without a name shares this named system mutex, so those locks exclude
        /// each other across processes.
        /// </summary>
        const string MutexName = "Mutex-lock-FAA9569-7DFE-4D6D-874D-19123FB16CBC-8739827";
        const int DefaultTimoutInSeconds = 60;
        public static IDisposable CreateCrossProcessLock()
        {
            return new ProcessLock(TimeSpan.FromSeconds(DefaultTimoutInSeconds), MutexName);
        }

        public static IDisposable CreateCrossProcessLock(TimeSpan timespan)
        {
            return new ProcessLock(timespan, MutexName);
        }
        public static IDisposable CreateCrossProcessLock(TimeSpan timespan, string mutexName)
        {
            return new ProcessLock(timespan, mutexName);
        }

        public static IDisposable CreateCrossProcessLock(int miliseconds, string mutexName)
        {
            return new ProcessLock(TimeSpan.FromMilliseconds(miliseconds), mutexName);
        }
    }
}
