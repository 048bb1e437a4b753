// --- Interploate with a standard dictionary and a list in order to realize fast keyed access with index. ---
using System;
using System.Collections;
using System.Collections.Generic;

namespace Eltalor.Collections
{
    /// <summary>
    /// Each entry is held twice, as one HashValuePair object in mList for position order and in
    /// mHash for key lookup; Add, Clear, Remove and RemoveKey change both under mLock so that both
    /// hold the same pairs.
    /// </summary>
    public class HashedList<keyT, dataT> : ICollection<dataT>
    {
        /// <summary>
        /// Because list and dictionary share this one object, setting Value through the indexer or
        /// SetKeyValue is seen by both index and key access.
        /// </summary>
        private class HashValuePair
        {
            public HashValuePair(keyT key, dataT value)
            {
                this.Key = key;
                this.Value = value;
            }
            public keyT Key { get; private set; }
            public dataT Value { get; set; }
        }
        private List<HashValuePair> mList = new List<HashValuePair>();
        private Dictionary<keyT, HashValuePair> mHash = new Dictionary<keyT, HashValuePair>();
        private object mLock = new object();

        public HashedList() { }

        //Index
        public dataT this[int index]
        {
            get
            {
                // Reads the list without taking mLock; an index outside 0..Count-1 makes List
                // throw ArgumentOutOfRangeException.
                return this.mList[index].Value;
            }
            set
            {
                this.mList[index].Value = value;
            }
        }

        //key
        public dataT GetKeyValue(keyT key)
        {
            lock (this.mLock)
            {
                // A missing key yields default(dataT), null or zero, which cannot be told apart
                // from a stored default value.
                if (mHash.ContainsKey(key))
                    return this.mHash[key].Value;
                return default(dataT);
            }
        }
        public void SetKeyValue(keyT key, dataT value)
        {
            // The dictionary indexer throws KeyNotFoundException for a key that was never added.
            this.mHash[key].Value = value;
        }

        #region ICollection<dataT> メンバ
        void ICollection<dataT>.Add(dataT item)
        {
            // Entries need a key, so the key-less interface Add throws; callers use Add(key, item)
            // instead.
            throw new NotSupportedException();
        }

        public void Add(keyT key, dataT item)
        {
            lock (this.mLock)
            {
                HashValuePair val = new HashValuePair(key, item);
                // Dictionary.Add throws ArgumentException on a duplicate key before the list is
                // touched, so list and dictionary stay in step.
                this.mHash.Add(key, val);
                this.mList.Add(val);
            }
        }

        public void Clear()
        {
            lock (this.mLock)
            {
                this.mList.Clear();
                this.mHash.Clear();
            }
        }

        public int IndexOf(dataT item)
        {
            int index = -1;
            lock (this.mLock)
            {
                int count = this.mList.Count;
                for (int i = 0; i < count; i++)
                {
                    // object.Equals also handles null on either side; values are matched by
                    // equality in a linear scan over the list.
                    if (object.Equals(this.mList[i].Value, item))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        public int LastIndexOf(dataT item)
        {
            int index = -1;
            lock (this.mLock)
            {
                int count = this.mList.Count;
                for (int i = count - 1; i >= 0; i--)
                {
                    if (object.Equals(this.mList[i].Value, item))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        public int IndexOfKey(keyT key)
        {
            int index = -1;
            lock (this.mLock)
            {
                int count = this.mList.Count;
                for (int i = 0; i < count; i++)
                {
                    // The dictionary holds no positions, so a key's index is found by a linear
                    // scan of the list; the result is -1 when no key matches.
                    if (this.mList[i].Key.Equals(key))
                        index = i;
                }
            }
            return index;
        }

        public bool Contains(dataT item)
        {
            // Tests values, not keys; ContainsKey is the key lookup.
            return (this.IndexOf(item) == -1) ? false : true;
        }

        public bool ContainsKey(keyT key)
        {
            bool ret = false;
            lock (this.mLock)
            {
                ret = this.mHash.ContainsKey(key);
            }
            return ret;
        }

        public void CopyTo(dataT[] array, int arrayIndex)
        {
            lock (this.mLock)
            {
                int count = this.mList.Count;
                // Throws IndexOutOfRangeException when the array has fewer than Count slots from
                // arrayIndex on.
                for (int i = 0; i < count; i++)
                    array[arrayIndex + i] = this.mList[i].Value;
            }
        }

        public int Count
        {
            get { return this.mList.Count; }
        }

        bool ICollection<dataT>.IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }

        public bool Remove(dataT item)
        {
            bool ret = false;
            lock (this.mLock)
            {
                // IndexOf takes mLock again; Monitor locks are re-entrant on the same thread, so
                // this nesting does not block. Only the first matching value is removed.
                int index = this.IndexOf(item);
                if (index > -1)
                {
                    HashValuePair val = this.mList[index];
                    // HashValuePair does not override Equals, so List.Remove finds this exact
                    // object by reference.
                    this.mList.Remove(val);
                    this.mHash.Remove(val.Key);
                    ret = true;
                }
            }
            return ret;
        }

        public bool RemoveKey(keyT key)
        {
            bool ret = false;
            lock (this.mLock)
            {
                // A missing key makes the dictionary indexer throw KeyNotFoundException, so
                // whenever this method returns, it returns true.
                HashValuePair val = this.mHash[key];
                this.mList.Remove(val);
                this.mHash.Remove(val.Key);
                ret = true;
            }
            return ret;
        }

        #region IEnumerator<dataT> class
        /// <summary>
        /// Reads the parent's live list by index with no lock or version check, so adds or removes
        /// during a loop shift what it yields instead of throwing.
        /// </summary>
        private class HashedListEnumerator : IEnumerator<dataT>
        {
            private HashedList<keyT, dataT> mParent;
            private int mIndex = -1;
            public HashedListEnumerator(HashedList<keyT, dataT> parent)
            {
                this.mParent = parent;
            }
            public dataT Current
            {
                get { return this.mParent.mList[this.mIndex].Value; }
            }
            public void Dispose()
            {
                // After Dispose the parent is gone, and Current or MoveNext then throw
                // NullReferenceException.
                this.mParent = null;
            }
            object IEnumerator.Current
            {
                get { return this.Current; }
            }
            public bool MoveNext()
            {
                // Advances before comparing, so the first call moves from -1 to 0 and an empty
                // list returns false at once.
                return ++this.mIndex < this.mParent.mList.Count;
            }
            public void Reset()
            {
                this.mIndex = -1;
            }
        }
        #endregion

        public IEnumerator<dataT> GetEnumerator()
        {
            return new HashedListEnumerator(this);
        }

        #endregion

        #region IEnumerable メンバ

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }

}
