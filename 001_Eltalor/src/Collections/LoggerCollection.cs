/*
 * Sends each write to every registered ILogger and is itself an ILogger, so one collection can be
 * registered inside another. Writes, registration and removal all take the same lock. A write
 * therefore sees a fixed set of loggers, and writes made through this collection reach each logger
 * one at a time. A notice written without a format goes out with an empty format and
 * LoggerOptions.None. A group plus message is first wrapped in a new Notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltalor.Collections
{
    public class LoggerCollection : ILogger, ICollection<ILogger>
    {
        #region ILogger Members

        public void Write(string info)
        {
            // The lock is held for the whole loop, so one slow logger delays every other writer on
            // this collection.
            lock (lockObj)
            foreach (ILogger log in loggers)
                log.Write(info);
        }

        public void Write(Notice item, string format, LoggerOptions options)
        {
            lock (lockObj)
                foreach (ILogger log in loggers)
                    log.Write(item, format, options);
        }

        /// <summary>
        /// This only forgets the registered loggers and does not call Dispose on them.
        /// </summary>
        public void Dispose()
        {
            loggers.Clear();
        }

        #endregion

        public void Write(Notice item)
        {
            lock (lockObj)
                foreach (ILogger log in loggers)
                    log.Write(item, "", LoggerOptions.None);
        }

        public void Write(NoticeGroup type, string msg)
        {
            lock (lockObj)
            {
                // Taking lockObj again here is allowed because .NET monitor locks are reentrant on
                // the owning thread.
                Write(new Notice(msg, type, null, false));
            }
        }
        public void WriteLine(string msg)
        {
            lock (lockObj)
            {
                // The line ending is added here, and each logger receives the text through its
                // plain text Write, not the notice path.
                foreach (ILogger log in loggers)
                    log.Write(msg + "\r\n");
            }
        }

        public void RegisterLogger(ILogger logger)
        {
            lock (lockObj)
            {
                loggers.Add(logger);
            }
        }

        public void UnregisterAllLoggers()
        {
            lock (lockObj)
            {
                loggers.Clear();
            }
        }

        public void UnregisterLogger(ILogger logger)
        {
            lock (lockObj)
            {
                // Only the first occurrence is removed. RegisterLogger accepts duplicates, so a
                // logger registered twice is still registered once after one call.
                if (loggers.Contains(logger))
                    loggers.Remove(logger);
            }
        }

        #region ILogger Members


        string ILogger.Name
        {
            get { return "Logger Collection"; }
        }

        void ILogger.SetLoggerName(string name)
        { }

        #endregion

        #region ICollection<ILogger> Members

        void ICollection<ILogger>.Add(ILogger item)
        {
            lock (lockObj)
                loggers.Add(item);
        }

        void ICollection<ILogger>.Clear()
        {
            lock (lockObj)
                loggers.Clear();
        }

        public bool Contains(ILogger item)
        {
            lock (lockObj)
                return loggers.Contains(item);
        }

        void ICollection<ILogger>.CopyTo(ILogger[] array, int arrayIndex)
        {
            lock (lockObj)
                loggers.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return loggers.Count; }
        }

        bool ICollection<ILogger>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<ILogger>.Remove(ILogger item)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IEnumerable<ILogger> Members

        /// <summary>
        /// The live list's enumerator is returned without the lock, and a registration during
        /// enumeration makes List&lt;T&gt; enumeration throw.
        /// </summary>
        public IEnumerator<ILogger> GetEnumerator()
        {
            return loggers.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        private object lockObj = new object();
        private List<ILogger> loggers = new List<ILogger>();
    }
}
