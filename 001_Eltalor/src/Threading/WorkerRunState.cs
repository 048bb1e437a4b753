/*
 * Run states of a worker: idle, running, finished or cancelled.
 */
namespace Eltalor.Threading
{
    public enum WorkerRunState
    {
        Idle,
        Running,
        Finished,
        Cancelled
    }
}
