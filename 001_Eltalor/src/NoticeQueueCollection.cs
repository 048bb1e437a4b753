/*
 * Adds Notice-building enqueue overloads to a tagged queue collection. The overloads without a
 * Guid reach the inherited untagged Enqueue and land in the default queue; those taking qtag go
 * through the inherited tagged Enqueue, which creates the queue for that tag on first use. In both
 * sets the shorter forms fill in General or Error, a null tag and a false debug flag before
 * calling the full form.
 */
using System;
using Eltalor.Collections;

namespace Eltalor
{
    public class NoticeQueueCollection : QueueCollection<Notice>
    {
        public NoticeQueueCollection()
        {
        }

        public void Enqueue(string message, NoticeGroup type, object tag, bool isDebug)
        {
            Enqueue(new Notice(message, type, tag, isDebug));
        }
        public void Enqueue(string message, NoticeGroup type, object tag)
        {
            Enqueue(message, type, tag, false);
        }
        public void Enqueue(string message, NoticeGroup type)
        {
            Enqueue(message, type, null, false);
        }
        public void Enqueue(string message)
        {
            Enqueue(message, NoticeGroup.General, null, false);
        }
        public void Enqueue(string message, Exception e)
        {
            Enqueue(message, NoticeGroup.Error, e, false);
        }
        /// <summary>
        /// An empty message suffices, since the no-format ToString falls back to the exception's
        /// message.
        /// </summary>
        public void Enqueue(Exception e)
        {
            Enqueue("", NoticeGroup.Error, e, false);
        }

        /// <summary>
        /// qtag picks the queue, while tag is the Notice's own payload object; the two are
        /// unrelated.
        /// </summary>
        public void Enqueue(Guid qtag, string message, NoticeGroup type, object tag, bool isDebug)
        {
            Enqueue(qtag, new Notice(message, type, tag, isDebug));
        }
        public void Enqueue(Guid qtag, string message, NoticeGroup type, object tag)
        {
            Enqueue(qtag, message, type, tag, false);
        }
        public void Enqueue(Guid qtag, string message, NoticeGroup type)
        {
            Enqueue(qtag, message, type, null, false);
        }
        public void Enqueue(Guid qtag, string message)
        {
            Enqueue(qtag, message, NoticeGroup.General, null, false);
        }
        public void Enqueue(Guid qtag, string message, Exception e)
        {
            Enqueue(qtag, message, NoticeGroup.Error, e, false);
        }
        public void Enqueue(Guid qtag, Exception e)
        {
            Enqueue(qtag, "", NoticeGroup.Error, e, false);
        }
    }
}
