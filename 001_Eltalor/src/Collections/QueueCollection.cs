/*
 * Keeps items in separate FIFO queues chosen by a Guid tag while also recording arrival order
 * across all tags. Each item is wrapped once, and the same Wrapper object goes into both its tag's
 * queue and the linear queue; taking it from one side removes that very object from the other,
 * relying on reference equality of Wrapper. An outer lock keeps the two views in step, and the
 * inner queues' own locks are always taken inside it.
 */
using System;
using System.Collections.Generic;

namespace Eltalor.Collections
{
    public class QueueCollection<dataT>
    {
        /// <summary>
        /// Created once per closed generic type, so QueueCollection&lt;Notice&gt; and
        /// QueueCollection&lt;string&gt; get different default tags.
        /// </summary>
        public static readonly Guid DEFAULT_QUEUE = Guid.NewGuid();

        class Wrapper
        {
            public Guid Tag { get; set; }
            public dataT Data { get; set; }

            public Wrapper(Guid tag, dataT data)
            {
                Tag = tag;
                Data = data;
            }
        }

        SortedList<Guid, LinkedListQueue<Wrapper>> mQueues = new SortedList<Guid, LinkedListQueue<Wrapper>>();
        LinkedListQueue<Wrapper> mLinearQueue = new LinkedListQueue<Wrapper>();

        object mLockObj = new object();

        public QueueCollection()
        {
            // The default queue exists from the start, so the untagged Enqueue can index it
            // directly.
            mQueues.Add(DEFAULT_QUEUE, new LinkedListQueue<Wrapper>());
        }

        public void Enqueue(Guid tag, dataT data)
        {
            lock (mLockObj)
            {
                // An unknown tag gets its queue created on first use.
                if (!mQueues.ContainsKey(tag))
                    mQueues.Add(tag, new LinkedListQueue<Wrapper>());
            
                Wrapper w = new Wrapper(tag, data);

                mQueues[tag].Enqueue(w);
                mLinearQueue.Enqueue(w);
            }
        }
        public void Enqueue(dataT data)
        {
            lock (mLockObj)
            {
                Wrapper w = new Wrapper(DEFAULT_QUEUE, data);
                mQueues[DEFAULT_QUEUE].Enqueue(w);
                mLinearQueue.Enqueue(w);
            }
        }

        public dataT Dequeue(Guid tag)
        {
            Wrapper w;

            lock (mLockObj)
            {
                // A tag that was never enqueued throws KeyNotFoundException, and an empty tag
                // queue throws from LinkedListQueue.Dequeue.
                w = mQueues[tag].Dequeue();
                // Remove scans the linear list, so this costs time in proportion to the total
                // number of pending items.
                mLinearQueue.Remove(w);
            }

            return w.Data;
        }
        public dataT Dequeue()
        {
            Wrapper w;

            lock (mLockObj)
            {
                // Takes the oldest item of any tag, then removes the same Wrapper from its own tag
                // queue. Example: enqueue A under tag T, then B untagged; Dequeue() returns A and
                // leaves only B in both views.
                w = mLinearQueue.Dequeue();
                mQueues[w.Tag].Remove(w);
            }

            return w.Data;
        }
    }
}
