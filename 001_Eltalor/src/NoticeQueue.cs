/*
 * Adds shorthand enqueue overloads that build a Notice from its parts and push it onto the
 * inherited locked queue; each shorter overload fills in defaults and ends in the four-argument
 * form.
 */
using System;
using Eltalor.Collections;

namespace Eltalor
{
    public class NoticeQueue : LinkedListQueue<Notice>
    {
        public NoticeQueue()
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
        /// <summary>
        /// Exception overloads set the group to Error and store the exception as the tag, so tokens
        /// such as %e and %E can reach it.
        /// </summary>
        public void Enqueue(string message, Exception e)
        {
            Enqueue(message, NoticeGroup.Error, e, false);
        }
        public void Enqueue(Exception e)
        {
            // An empty message is enough here, because Notice.ToString() with no format returns
            // the exception's message when the tag is an Exception.
            Enqueue("", NoticeGroup.Error, e, false);
        }
    }
}
