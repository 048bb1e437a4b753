/*
 * Builds thread bodies that call a delegate over and over until a shared ThreadLoopSignal is
 * cancelled. The delegate returns whether it did any work; on false, or while the signal is idle,
 * the loop sleeps for the signal's IdleTime. Exceptions go to a handler and the loop carries on.
 * QueueUserWorkItem creates a signal and starts such a loop on its own background thread.
 */
using System;
using System.Threading;

namespace Eltalor.Threading
{
    /// <summary>
    /// Creates parameterized thread start for looping.
    /// </summary>
    public static class ThreadLoop
    {
        /// <summary>
        /// Spawns a parameterized thread start.
        /// </summary>
        /// <param name="signal">The thread signal.</param>
        /// <param name="method">The thread method.</param>
        /// <param name="state">Thread state.</param>
        /// <returns></returns>
        public static ParameterizedThreadStart Spawn(ThreadLoopSignal signal, ThreadLoopDelegate method, Object state, ThreadLoopExceptionDelegate exception)
        {
            // The thread argument obj is ignored; method always gets the state captured here.
            return new ParameterizedThreadStart(obj =>
            {
                while (!signal.IsCancel)
                {
                    try
                    {
                        if (!signal.Idle)
                        {
                            // A true return loops again at once, so a method that always returns
                            // true keeps the thread busy without sleeping.
                            if (!method(state))
                                Thread.Sleep(signal.IdleTime);
                        }
                        else
                            Thread.Sleep(signal.IdleTime);
                    }
                    catch (Exception e)
                    {
                        // The loop goes on after the handler returns; an exception thrown by the
                        // handler itself leaves the loop and ends it.
                        exception(e);
                    }
                }
            });
        }

        public static WaitCallback PSpawn(ThreadLoopSignal signal, ThreadLoopDelegate method, Object state, ThreadLoopExceptionDelegate exception)
        {
            // Same loop as Spawn, in the shape ThreadPool.QueueUserWorkItem takes; the pool thread
            // stays in the loop until cancellation.
            return new WaitCallback(obj =>
            {
                while (!signal.IsCancel)
                {
                    try
                    {
                        if (!signal.Idle)
                        {
                            if (!method(state))
                                Thread.Sleep(signal.IdleTime);
                        }
                        else
                            Thread.Sleep(signal.IdleTime);
                    }
                    catch (Exception e)
                    {
                        exception(e);
                    }
                }
            });
        }

        /// <summary>
        /// Spawns a parameterized thread start (for use with ThreadStart.)
        /// </summary>
        /// <param name="signal">The thread signal.</param>
        /// <param name="method">The thread method.</param>
        /// <returns></returns>
        public static ParameterizedThreadStart Spawn(ThreadLoopSignal signal, ThreadLoopDelegate method, ThreadLoopExceptionDelegate exception)
        {
            return Spawn(signal, method, null, exception);
        }

        /// <summary>
        /// Spawns a work item for a thread pool.
        /// </summary>
        /// <param name="signal">The thread signal.</param>
        /// <param name="method">The thread method.</param>
        /// <returns></returns>
        public static WaitCallback PSpawn(ThreadLoopSignal signal, ThreadLoopDelegate method, ThreadLoopExceptionDelegate exception)
        {
            return PSpawn(signal, method, null, exception);
        }

        public static ThreadLoopSignal QueueUserWorkItem(ThreadLoopDelegate method, Object state, ThreadLoopExceptionDelegate exception)
        {
            // Loops started here sleep 200 ms when idle or when the method reports no work.
            ThreadLoopSignal signal = new ThreadLoopSignal(200);

            Thread thread = new Thread(Spawn(signal, method, state, exception));

            // As a background thread, it does not keep the process alive once the foreground
            // threads end.
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Highest;
            thread.Start(state);

            return signal;
        }

        public static ThreadLoopSignal QueueUserWorkItem(ThreadLoopDelegate method, ThreadLoopExceptionDelegate exception)
        {
            return QueueUserWorkItem(method, null, exception);
        }
    }

    /// <summary>
    /// The loop reads these fields on each pass. One signal may drive several loops, and Cancel
    /// stops each of them after its current call or sleep.
    /// </summary>
    public class ThreadLoopSignal
    {
        public bool IsCancel;
        public bool Idle;
        /// <summary>
        /// The only constructor overwrites this value.
        /// </summary>
        public int IdleTime = 300;

        public ThreadLoopSignal(int idletime) { IdleTime = idletime; }

        public void Cancel()
        {
            IsCancel = true;
        }
    }
}
