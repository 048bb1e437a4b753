/*
 * Collects log output in memory: strings and notices are queued on a NoticeQueue under SyncRoot
 * rather than written anywhere, for a reader to take later. The format and options passed to Write
 * are not used.
 */
using System.Collections.Generic;
using Eltalor.Collections;

namespace Eltalor
{
    public class NoticeLogger : ILogger
    {
        private NoticeQueue queue = new NoticeQueue();

        public NoticeLogger()
        {
            this.SyncRoot = new object();
        }

        #region ILogger メンバ

        /// <summary>
        /// The queue is handed out directly; a reader dequeuing while writers run can lock
        /// SyncRoot, as Write and Clear do.
        /// </summary>
        public NoticeQueue Queue
        {
            get
            {
                return this.queue;
            }
        }

        public void Clear()
        {
            lock (this.SyncRoot)
            {
                this.queue.Clear();
            }
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Set logger name.
        /// </summary>
        /// <param name="name">log name</param>
        public void SetLoggerName(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Queue the message.
        /// </summary>
        /// <param name="info">the message</param>
        public void Write(string info)
        {
            lock (this.SyncRoot)
            {
                this.queue.Enqueue(info);
            }
        }

        public void Write(Notice item, string format, LoggerOptions options)
        {
            lock (this.SyncRoot)
            {
                this.queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Holds nothing to release; queued notices stay in the queue.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        #region ILockable メンバ

        public object SyncRoot
        {
            get;
            private set;
        }
        #endregion

    }
}
