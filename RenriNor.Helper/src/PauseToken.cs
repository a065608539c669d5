/*
 * Lets a controller pause and resume async workers. While paused, the source holds a pending
 * TaskCompletionSource, and tokens return its task to await, or an already completed task
 * otherwise. Resuming nulls the field and completes that task, releasing all waiters at once.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RenriNor.Helper
{
    public class PauseTokenSource{ 
        internal static readonly Task s_completedTask = Task.FromResult(true); 

        public bool IsPaused { 
            get { return m_paused != null; }

            set { 
                if (value) { 
                    TaskCompletionSource<bool> newTCS = new TaskCompletionSource<bool>(); 
                    // Installs the new source only if none exists, so a second pause keeps the
                    // first task that its waiters hold.
                    Interlocked.CompareExchange(ref m_paused, newTCS, null); 
                } 
                else { 
                    while (true) { 
                        TaskCompletionSource<bool> tcs = m_paused; 
                        if (tcs == null) return; 
                        // Retries if another thread changed the field; only the winning exchange
                        // calls SetResult, so each pause is completed once.
                        if (Interlocked.CompareExchange(ref m_paused, null, tcs) == tcs) { 
                            tcs.SetResult(true); 
                            break; 
                        } 
                    } 
                } 
            } 
        } 

        private volatile TaskCompletionSource<bool> m_paused; 

        public PauseToken Token { get { return new PauseToken(this); } }

        internal Task WaitWhilePausedAsync(){ 
            TaskCompletionSource<bool> tcs = m_paused; 
            return tcs != null ? tcs.Task : s_completedTask; 
        } 
    }

    public struct PauseToken{ 
        private readonly PauseTokenSource m_source;

        internal PauseToken(PauseTokenSource source) { m_source = source; }

        public bool IsPaused{
            get {
                // A None or default token has no source and is never paused.
                return m_source != null && m_source.IsPaused;
            }
        }

        public Task WaitWhilePausedAsync(){ 
            return IsPaused ? m_source.WaitWhilePausedAsync() : PauseTokenSource.s_completedTask; 
        }

        private static PauseToken _none = new PauseToken(null); 
        public static PauseToken None { get { return _none; } } 
    } 
}
