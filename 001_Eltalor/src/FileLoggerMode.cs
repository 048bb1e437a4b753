/*
 * Enumerates the three values Cyclic, New and Append for file logging.
 */
using System.Timers;

namespace Eltalor
{
    public enum FileLoggerMode
    {
        Cyclic,
        New,
        Append,
    }
}
