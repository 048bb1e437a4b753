namespace Eltalor.Threading
{
    /// <summary>
    /// Completion callback is a client defined method to receive notification
    /// on thread termination.
    /// </summary>
    /// <param name="state">the client data object</param>
    /// <param name="runstate">the run state of the worker</param>
    /// <param name="isexception">whether the thread exited with an exception</param>
    public delegate void CompletionCallback(object state, WorkerRunState runstate, bool isexception);

    /// <summary>
    /// Follower object expects notification that thread is shutting down.
    /// </summary>
    public interface IFollower
    {
        /// <summary>
        /// Called with the worker whose thread is shutting down.
        /// </summary>
        void Follow(MonitoredWorker worker);
    }

    /// <summary>
    /// A MonitoredWaitCallback executes a piece of work within the context of
    /// a worker thread. The method has access to a signal.
    /// </summary>
    /// <param name="state">client state</param>
    /// <param name="signal">indication of the next action for the thread</param>
    public delegate void MonitoredWaitCallback(object state, MonitoredWorker.Signal signal);
}
