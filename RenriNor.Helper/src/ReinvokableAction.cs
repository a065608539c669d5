using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenriNor.Helper
{
    /// <summary>
    /// This class contains a function that cancels its previous invokation when new invocated
    /// </summary>
    public class ReinvokableAction
    {
        /// <summary>
        /// All access to _actions goes through this lock, because the background tasks remove their
        /// own entries from other threads.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Each running task is keyed by its own token source, so a task can remove only its own
        /// entry when it finishes.
        /// </summary>
        private Dictionary<CancellationTokenSource, Task> _actions =
                new Dictionary<CancellationTokenSource, Task>();

        public ReinvokableAction()
        {
        }

        /// <summary>
        /// Returns if this ReinvokableAction still performing.
        /// </summary>
        public bool IsInvoked
        {
            get
            {
                lock (_lock) return _actions.Any();
            }
        }

        /// <summary>
        /// cancels all invoked in instance.
        /// </summary>
        public void Cancel()
        {
            lock (_lock)
            {
                foreach (CancellationTokenSource ct in _actions.Keys)
                    ct.Cancel();
            }
        }

        /// <summary>
        /// cancels all invoked in instance and waits them to cancel.
        /// May take some time to complete.
        /// </summary>
        public async Task<bool> CancelAsync(int timePause = 50)
        {
            bool done;
            lock (_lock)
            {
                // If nothing is running, the wait loop is skipped and the method returns at once.
                done = !_actions.Any();
                if (!done)
                    foreach (CancellationTokenSource ct in _actions.Keys)
                        ct.Cancel();
            }

            // Thread.Sleep blocks the calling thread, so although this method is async, the caller
            // does not get control back until every task has removed itself.
            while (!done)
            {
                Thread.Sleep(timePause);
                lock (_lock) done = !_actions.Any();
            }
            return true;
        }

        /// <summary>
        /// Invoke a function, that takes a
        /// CancellationToken instance as an argument, using cancellation to indicate 
        /// the previously started Task should stop running.
        /// </summary>
        public Task<TResult> Invoke<TResult>(Func<CancellationToken, TResult> function, int timePause = 50) where TResult:class
        {
            lock (_lock) // prevent concurrency
            {
                foreach (CancellationTokenSource ct in _actions.Keys)
                    ct.Cancel();

                // The token source cancels itself after timePause milliseconds, so an uncancelled
                // function still sees its token requested once that time has passed.
                var cts = new CancellationTokenSource(timePause);
                // start your asynchronous operation, passing the token to it
                var ret = Task.Run((() => 
                {
                    TResult result;
                    try { result = function(cts.Token); }
                    // The entry is removed before the cancellation check, so IsInvoked and
                    // CancelAsync see the task as finished even when its result is dropped.
                    finally { lock (_lock) _actions.Remove(cts); }
                    // A cancelled run, whether cancelled by a later Invoke or by the timeout,
                    // returns null instead of a result. This is why TResult must be a class.
                    if (cts.Token.IsCancellationRequested) return null;
                    return result;
                }));
                // The entry is added while the lock is still held, and the task's own removal also
                // needs that lock. Removal therefore always comes after this Add.
                _actions.Add(cts, ret);
                return ret;
            }
        }
        /// <summary>
        /// Invoke a function, that takes an argument and a
        /// CancellationToken instance as an argument, using cancellation to indicate 
        /// the previously started Task should stop running.
        /// </summary>
        public Task<TResult> Invoke<T1, TResult>(Func<T1, CancellationToken, TResult> function, T1 arg1, int timePause = 50) where TResult : class
        {
            try { 
            lock (_lock) // prevent concurrency
            {
                foreach (CancellationTokenSource ct in _actions.Keys)
                    ct.Cancel();
                
                // The token source cancels itself after timePause milliseconds, as in the
                // single-argument overload.
                var cts = new CancellationTokenSource(timePause);
                // start your asynchronous operation, passing the token to it
                var ret = Task.Run((() => 
                {
                    TResult result;
                    try { result = function(arg1, cts.Token); }
                    finally { lock (_lock) _actions.Remove(cts); }
                    if (cts.Token.IsCancellationRequested) return null;
                    return result;
                }));
                _actions.Add(cts, ret);
                return ret;
            }
            }catch(Exception ex) {
                // The exception is logged and then rethrown unchanged, so callers still see the
                // failure.
                Console.WriteLine(ex.ToString());
                throw;
            }
        }
    }
}
