using System;
using System.Collections;
using System.Collections.Generic;

namespace Eltalor.Collections
{
    [Serializable]
    public class BiDictionary<keyT, dataT> : ICollection, IEnumerable
    {
        public BiDictionary()
        {
            if (typeof(keyT) == typeof(dataT))
                throw new System.Exception("Key and data types cannot be the same.");
        }

        /// <summary>
        /// Add a partnered key and data pair.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Data.</param>
        public void Add(keyT key, dataT value)
        {
            if (!mForward.ContainsKey(key) && 
                !mReverse.ContainsKey(value))
            { 
                this.mForward.Add(key, value); 
                this.mReverse.Add(value, key);
            }
            else throw new Exception("Every key value pair must be unique.");
        }

        /// <summary>
        /// Add a partnered data and key pair.
        /// </summary>
        /// <param name="value">Data.</param>
        /// <param name="key">Key.</param>
        public void Add(dataT value, keyT key)
        {
            if (!mForward.ContainsKey(key) &&
                !mReverse.ContainsKey(value))
            {
                this.mReverse.Add(value, key);
                this.mForward.Add(key, value);
            }
            else throw new Exception("Every key value pair must be unique.");
        }

        /// <summary>
        /// Get the data value for a given key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Searched data.</returns>
        public dataT this[keyT key] { get { return mForward[key]; } }

        /// <summary>
        /// Get the Key value for a given data.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <returns>Search key.</returns>
		public keyT this[dataT data]   { get { return mReverse[data]; } }

        /// <summary>
        /// Clear all the entries.
        /// </summary>
        public void Clear()
        {
            this.mForward.Clear();
            this.mReverse.Clear();
        }

        /// <summary>
        /// Does the container contain a key.
        /// </summary>
        /// <param name="key">Key to search.</param>
        /// <returns>TRUE if found otherwise false.</returns>
		public bool ContainsKey(keyT key)
        {
            return this.mForward.ContainsKey(key);
        }
        
        /// <summary>
        /// Does the container contain a value.
        /// </summary>
        /// <param name="value">Value to search.</param>
        /// <returns>TRUE if found otherwise false.</returns>
		public bool ContainsValue(dataT value)
        {
            return mReverse.ContainsKey(value);
        }
        
       
        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotImplementedException();
        }

        public int Count
        {
            get { return mForward.Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { return mLock; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return mForward.GetEnumerator();
        }

        #endregion

        // private members
        private Dictionary<keyT, dataT> mForward = new Dictionary<keyT, dataT>();
        private Dictionary<dataT, keyT> mReverse = new Dictionary<dataT, keyT>();
        private object mLock = new object();
    }
}
