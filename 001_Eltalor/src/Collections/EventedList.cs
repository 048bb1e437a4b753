/*
 * Wraps a List and raises events around changes to it. Insert, Add, RemoveAt and Remove call a
 * before handler, change the list, then call an after handler, while Clear raises only an after
 * event. Members that read or change the list hold the private lock, and handlers run while that
 * lock is held, so a before handler that throws stops the change. Adding and removing handlers
 * uses method-level synchronization rather than that lock.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Eltalor.Collections
{
    /// <summary>
    /// Signature for events that carry only the list, as AfterClear does.
    /// </summary>
    public delegate void EventedListEvent<dataT>(EventedList<dataT> list);
    /// <summary>
    /// EventedList event when a item is inserted.
    /// </summary>
    public delegate void EventedListInsertEvent<dataT>(EventedList<dataT> list, int index, dataT item);
    /// <summary>
    /// EventedList event when a item is removed.
    /// </summary>
    public delegate void EventedListRemoveEvent<dataT>(EventedList<dataT> list, dataT item);

    public class EventedList<dataT> : IList<dataT>
    {
        public event EventedListEvent<dataT> AfterClear
        {
            // Synchronized on an instance accessor locks the list instance, so handlers added or
            // removed from several threads on the same list are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { afterClear += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { afterClear -= value; }
        }
        private event EventedListEvent<dataT> afterClear;

        public event EventedListInsertEvent<dataT> BeforeInsert
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { beforeInsert += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { beforeInsert -= value; }
        }
        private event EventedListInsertEvent<dataT> beforeInsert;

        public event EventedListInsertEvent<dataT> AfterInsert
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { afterInsert += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { afterInsert -= value; }
        }
        private event EventedListInsertEvent<dataT> afterInsert;

        public event EventedListRemoveEvent<dataT> BeforeRemove
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { beforeRemove += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { beforeRemove -= value; }
        }
        private event EventedListRemoveEvent<dataT> beforeRemove;

        public event EventedListRemoveEvent<dataT> AfterRemove
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { afterRemove += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { afterRemove -= value; }
        }
        private event EventedListRemoveEvent<dataT> afterRemove;

        private object mLock = new object();
        private List<dataT> mList;

        public EventedList()
        {
            mList = new List<dataT>();
        }

        public EventedList(int capacity)
        {
            mList = new List<dataT>(capacity);
        }

        public EventedList(IEnumerable<dataT> collection)
        {
            mList = new List<dataT>(collection);
        }

        protected virtual void OnAfterClear()
        {
            // The delegate is copied into a local first, so a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke; the other On
            // methods follow the same pattern.
            EventedListEvent<dataT> handler = afterClear;
            if (handler != null) handler.Invoke(this);
        }

        protected virtual void OnBeforeInsert(int index, dataT item)
        {
            EventedListInsertEvent<dataT> handler = beforeInsert;
            if (handler != null) handler.Invoke(this, index, item);
        }

        protected virtual void OnAfterInsert(int index, dataT item)
        {
            EventedListInsertEvent<dataT> handler = afterInsert;
            if (handler != null) handler.Invoke(this, index, item);
        }

        protected virtual void OnBeforeRemove(dataT item)
        {
            EventedListRemoveEvent<dataT> handler = beforeRemove;
            if (handler != null) handler.Invoke(this, item);
        }

        protected virtual void OnAfterRemove(dataT item)
        {
            EventedListRemoveEvent<dataT> handler = afterRemove;
            if (handler != null) handler.Invoke(this, item);
        }

        /// <summary>
        /// Returns the same object the list locks internally, so locking on it from outside
        /// excludes every locked member, for example around an enumeration.
        /// </summary>
        public object SyncRoot
        {
            get { return mLock; }
        }

        #region IList<dataT> Members


        public int IndexOf(dataT item)
        {
            lock (mLock)
            {
                return mList.IndexOf(item);
            }
        }

        public void Insert(int index, dataT item)
        {
            lock (mLock)
            {
                // Before handlers see the target index; for an index past Count, mList.Insert
                // throws only after the before event has already run.
                OnBeforeInsert(index, item);
                mList.Insert(index, item);
                OnAfterInsert(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (mLock)
            {
                // Reading the item first hands it to both handlers and makes a bad index throw
                // before any event fires.
                dataT item = mList[index];
                OnBeforeRemove(item);
                mList.RemoveAt(index);
                OnAfterRemove(item);
            }
        }

        public dataT this[int index]
        {
            get
            {
                lock (mLock)
                {
                    return mList[index];
                }
            }
            // Setting an element replaces it without raising insert or remove events.
            set
            {
                lock (mLock)
                {
                    mList[index] = value;
                }
            }
        }

        #endregion

        #region ICollection<dataT> Members

        public void Add(dataT item)
        {
            lock (mLock)
            {
                // Both events get the new item's index: with 3 items the before event gets Count
                // 3, and after the add Count - 1 is again 3. Count takes the lock again, which the
                // same thread is allowed to do.
                OnBeforeInsert(Count, item);
                mList.Add(item);
                OnAfterInsert(Count - 1, item);
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
                // No remove event is raised per item, only AfterClear once the list is empty.
                mList.Clear();
                OnAfterClear();
            }
        }

        public bool Contains(dataT item)
        {
            lock (mLock)
            {
                return mList.Contains(item);
            }
        }

        public void CopyTo(dataT[] array, int arrayIndex)
        {
            lock (mLock)
            {
                mList.CopyTo(array, arrayIndex);
            }
        }

        public int Count
        {
            get
            {
                lock (mLock)
                {
                    return mList.Count;
                }
            }
        }

        bool ICollection<dataT>.IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region ICollection<dataT> Members

        public bool Remove(dataT item)
        {
            lock (mLock)
            {
                // Checking first means an absent item returns false without firing any event;
                // mList.Remove then drops only the first equal item.
                if (!mList.Contains(item))
                    return false;

                OnBeforeRemove(item);
                mList.Remove(item);
                OnAfterRemove(item);
                return true;
            }
        }

        #endregion

        #region IEnumerable<dataT> Members

        /// <summary>
        /// The enumerator is returned without the lock and reads the inner list live, so a change
        /// during enumeration makes the List enumerator throw on the next MoveNext.
        /// </summary>
        public IEnumerator<dataT> GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mList.GetEnumerator();
        }

        #endregion
    }
}
