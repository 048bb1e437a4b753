/*
 * Progress event signature that passes a WorkerRunState and a float perc value.
 */
using Eltalor.Threading;

namespace Eltalor.Windows
{
    public delegate void ProgressChangeEvent(object sender, WorkerRunState state, float perc);
}
