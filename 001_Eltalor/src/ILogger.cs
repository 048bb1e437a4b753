/*
 * Logger contract (name, renaming, raw text and formatted notice writes, disposal) and an
 * interface exposing a LoggerCollection.
 */
using System.Timers;

namespace Eltalor
{
    public interface ILogger
    {
        string Name { get; }
        void SetLoggerName(string name);
        void Write(string info);
        void Write(Notice item, string format, LoggerOptions options);
        void Dispose();
    }

    public interface ILoggingClass
    {
        Collections.LoggerCollection Logger { get; }
    }
}
