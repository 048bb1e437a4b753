/*
 * Keeps items in ascending order by storing each one as both key and value of a
 * System.Collections.Generic.SortedList<dataT, dataT>. Because items are keys, adding an item
 * equal to one already present throws ArgumentException, and a null item is rejected. Contains and
 * Remove find items by comparison, not by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltalor.Collections
{
    public class SortedList<dataT> : ICollection<dataT>
    {
        private System.Collections.Generic.SortedList<dataT, dataT> list = new System.Collections.Generic.SortedList<dataT, dataT>();

        public SortedList()
        { }

        /// <summary>
        /// The index is the position in sorted order: after adding 5, 2 and 9, [1] returns 5.
        /// </summary>
        public dataT this[int index]
        {
            get { return list.Values[index]; }
        }
        /// <summary>
        /// Returns the stored item that compares equal to key, and throws KeyNotFoundException if
        /// none does.
        /// </summary>
        public dataT this[dataT key]
        {
            get { return list[key]; }
        }

        public dataT[] ToArray()
        {
            return list.Values.ToArray();
        }

        #region ICollection
        public void Add(dataT item)
        {
            list.Add(item, item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(dataT item)
        {
            return list.ContainsKey(item);
        }

        public void CopyTo(dataT[] array, int arrayIndex)
        {
            list.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        bool ICollection<dataT>.IsReadOnly
        {
            get { throw new NotImplementedException(); }
        }

        public bool Remove(dataT item)
        {
            return list.Remove(item);
        }
        #endregion

        #region IEnumerable<dataT> Members

        public IEnumerator<dataT> GetEnumerator()
        {
            return list.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
