/*
 * Keeps items in a circular array whose mStart and mEnd indexes wrap past the end. When it grows,
 * it copies the items into a larger array laid out from slot 0. Enqueue grows the array before it
 * fills, and Dequeue resets both indexes to 0 once the queue empties. Read and Write reach items
 * by their offset from the head, and Trim shrinks the array to the item count.
 */
using System;

namespace Eltalor.Collections
{
    /// <summary>
    /// Fixed-array ring queue that grows in steps of half its starting capacity, at least 1.
    /// mStart is the first item and mEnd is one past the last.
    /// </summary>
    public class RingQueue<dataT>
    {
        private dataT[] mArray;
        private int mGrowBy;
        private int mStart;
        private int mEnd;
        /// <summary>
        /// Taken only by Expand and Trim; Enqueue, Dequeue, Peek, Read and Write change or read the
        /// indexes without it.
        /// </summary>
        private Object mLockObj = new Object();

        public RingQueue(int capacity)
        {
            // A capacity of 0 or 1 still gives a step of 1, so Expand can always grow the array; a
            // capacity of 100 gives 50.
            this.mGrowBy = Math.Max(1, capacity / 2);
            this.mArray = new dataT[capacity];
        }

        public RingQueue() : this(100) { }

        private void Expand(int amount)
        {
            lock (mLockObj)
            {
                // Rounds up to the next whole step strictly above amount: with a step of 50,
                // amount 1 gives 50 and amount 50 gives 100.
                int expandBy = (amount / mGrowBy + 1) * mGrowBy;
                int count = this.Count;

                dataT[] temp = new dataT[this.mArray.Length + expandBy];

                // Unwraps the items so the oldest lands in slot 0. In the wrapped case the run
                // from mStart to the array end is copied first, then slots 0 to mEnd after it.
                if (this.mEnd >= mStart)
                {
                    Array.Copy(this.mArray, this.mStart, temp, 0, this.mEnd - this.mStart);
                }
                else
                {
                    Array.Copy(this.mArray, this.mStart, temp, 0, this.mArray.Length - this.mStart);
                    Array.Copy(this.mArray, 0, temp, this.mArray.Length - this.mStart, this.mEnd);
                }

                this.mArray = temp;

                this.mStart = 0;
                this.mEnd = count;
            }
        }


        public void Trim()
        {
            lock (mLockObj)
            {
                dataT[] temp = new dataT[this.Count];

                if (mEnd >= mStart)
                {
                    Array.Copy(this.mArray, this.mStart, temp, 0, this.mEnd - this.mStart);
                }
                else
                {
                    Array.Copy(this.mArray, this.mStart, temp, 0, this.mArray.Length - this.mStart);
                    Array.Copy(this.mArray, 0, temp, this.mArray.Length - this.mStart, this.mEnd);
                }

                this.mArray = temp;
                this.mStart = 0;
                // The trimmed array is completely full, so the next Enqueue always expands first.
                this.mEnd = temp.Length;
            }
        }

        public void Enqueue(dataT data)
        {
            // Grows while one slot is still free, so mEnd never catches up with mStart and
            // mEnd == mStart always means empty.
            if (this.Count >= this.mArray.Length - 1)
                Expand(1);

            // mEnd may sit one past the last slot after a write; it wraps to 0 only when the next
            // item is stored.
            if (this.mEnd == this.mArray.Length)
                this.mEnd = 0;

            this.mArray[this.mEnd] = data;
            this.mEnd++;
        }

        public dataT Dequeue()
        {
            if (this.mStart == this.mEnd)
                throw new InvalidOperationException("There are no items in the queue.");

            dataT result = this.mArray[this.mStart++];

            // Resetting to 0 on empty lets later items fill from the start of the array without
            // wrapping.
            if (this.mStart == this.mEnd)
                this.mStart = this.mEnd = 0;
            else if (this.mStart == this.mArray.Length)
                this.mStart = 0;

            return result;
        }

        public dataT Peek()
        {
            if (this.mStart == this.mEnd)
                throw new InvalidOperationException("There are no items in the queue.");

            return this.mArray[this.mStart];
        }

        public dataT Read(int index)
        {
            if (this.mStart == this.mEnd)
                throw new InvalidOperationException("There are no items in the queue.");

            // Index counts from the head: with Length 10 and mStart 8, index 3 maps to 3 - (10 -
            // 8) = 1.
            int realindex = (this.mStart + index >= this.mArray.Length ? index - (this.mArray.Length - this.mStart) : this.mStart + index);

            return this.mArray[realindex];
        }

        public void Write(int index, dataT data)
        {
            if (this.mStart == this.mEnd)
                throw new InvalidOperationException("There are no items in the queue.");

            int realindex = (this.mStart + index >= this.mArray.Length ? index - (this.mArray.Length - this.mStart) : this.mStart + index);

            this.mArray[realindex] = data;
        }

        public int Count
        {
            get
            {
                // Wrapped example: Length 10, mStart 8 and mEnd 2 give 2 + 10 - 8 = 4.
                if (mEnd >= mStart)
                    return mEnd - mStart;
                else
                    return mEnd + mArray.Length - mStart;
            }
        }

        /// <summary>
        /// Enqueue holds at most Capacity - 1 items before growing; only Trim leaves the array
        /// full.
        /// </summary>
        public int Capacity { get { return mArray.Length; } }

    }

}
