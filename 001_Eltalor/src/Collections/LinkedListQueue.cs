/*
 * A first-in, first-out queue over a LinkedList in which every change and every read of the front
 * takes one private lock, serializing access from several threads.
 */
using System.Collections.Generic;

namespace Eltalor.Collections
{
    public class LinkedListQueue<dataT>
    {
        LinkedList<dataT> mQueue = new LinkedList<dataT>();
        
        object mLockObj = new object();

        public LinkedListQueue()
        {

        }

        public void Enqueue(dataT data)
        {
            lock (mLockObj)
            {
                mQueue.AddLast(data);
            }
        }
        public dataT Dequeue()
        {
            dataT result;

            lock(mLockObj)
            {
                // On an empty queue First is null, so Dequeue and Peek throw
                // NullReferenceException instead of waiting.
                result = mQueue.First.Value;
                mQueue.RemoveFirst();
            }

            return result;
        }
        public dataT Peek()
        {
            dataT result;

            lock (mLockObj)
            {
                result = mQueue.First.Value;
            }

            return result;
        }

        public bool Remove(dataT data)
        {
            bool result = false;
            lock (mLockObj)
            {
                // Removes only the first matching item, compared by the element type's equality,
                // and reports whether one was found.
                result = mQueue.Remove(data);
            }
            return result;
        }

        public void Clear()
        {
            lock (mLockObj)
            {
                mQueue.Clear();
            }
        }

        public int Count
        {
            // Read without taking the lock.
            get { return mQueue.Count; }
        }
    }
}
