/*
 * Wraps a single System.Collections.Hashtable so it can be used both as a generic IDictionary and
 * as the non-generic IDictionary. Every member forwards to that table. The generic members cast
 * keys and values to keyT and dataT as they leave it. Both interfaces therefore see the same
 * entries, and pairs added non-generically with other types fail only when read through the
 * generic side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Eltalor.Collections
{
    /// <summary>
    /// A generic facade over a non-generic Hashtable. Keys and values are cast on the way out, so
    /// entries added through IDictionary with other types throw InvalidCastException when read
    /// generically.
    /// </summary>
    public class Hashtable<keyT, dataT> : IDictionary<keyT, dataT>, IDictionary
    {
        /// <summary>
        /// The only storage, with no separate generic copy, so a change made through either
        /// interface is visible at once through the other.
        /// </summary>
        System.Collections.Hashtable table = new System.Collections.Hashtable();

        public Hashtable()
        {
        }

        #region IDictionary<keyT,dataT> Members

        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key is already present and
        /// ArgumentNullException for a null key, unlike the indexer setter.
        /// </summary>
        public void Add(keyT key, dataT value)
        {
            table.Add(key, value);
        }

        public bool ContainsKey(keyT key)
        {
            return table.ContainsKey(key);
        }

        public System.Collections.ICollection Keys
        {
            get { return table.Keys; }
        }

        /// <summary>
        /// The generic Keys and Values are snapshot lists, while the public non-generic ones are
        /// live views.
        /// </summary>
        ICollection<keyT> IDictionary<keyT, dataT>.Keys
        {
            get { return table.Keys.Cast<keyT>().ToList(); }
        }

        /// <summary>
        /// Hashtable.Remove returns nothing, so ContainsKey is checked first to report whether an
        /// entry was actually removed; a missing key gives false.
        /// </summary>
        public bool Remove(keyT key)
        {
            if (ContainsKey(key))
            {
                table.Remove(key);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checking ContainsKey before reading lets a stored null value return true, whereas
        /// reading the table alone could not tell it from a missing key.
        /// </summary>
        bool IDictionary<keyT, dataT>.TryGetValue(keyT key, out dataT value)
        {
            if (ContainsKey(key))
            {
                value = (dataT)table[key];
                return true;
            }

            value = default(dataT);
            return false;
        }

        public System.Collections.ICollection Values
        {
            get { return table.Values; }
        }

        ICollection<dataT> IDictionary<keyT, dataT>.Values
        {
            get { return table.Values.Cast<dataT>().ToList(); }
        }

        /// <summary>
        /// Reading a missing key returns null from Hashtable, so it casts to default for reference
        /// types and throws for value types.
        /// </summary>
        public dataT this[keyT key]
        {
            get
            {
                return (dataT)table[key];
            }
            // The setter adds a new entry or replaces an existing one, so unlike Add it does not
            // throw on a duplicate key.
            set
            {
                table[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<keyT,dataT>> Members

        public void Clear()
        {
            table.Clear();
        }

        public int Count
        {
            get { return table.Count; }
        }

        /// <summary>
        /// Goes through Add, so a pair whose key already exists throws rather than overwriting the
        /// stored value.
        /// </summary>
        void ICollection<KeyValuePair<keyT, dataT>>.Add(KeyValuePair<keyT, dataT> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<keyT, dataT>>.Contains(KeyValuePair<keyT, dataT> item)
        {
            // Values are compared with object.Equals, so two null values count as equal.
            return ContainsKey(item.Key) && Equals(table[item.Key], item.Value);
        }

        /// <summary>
        /// No bounds check is made: an array too short for Count entries from arrayIndex throws
        /// IndexOutOfRangeException part way, with earlier slots already written. Entries arrive in
        /// the table's enumeration order.
        /// </summary>
        void ICollection<KeyValuePair<keyT, dataT>>.CopyTo(KeyValuePair<keyT, dataT>[] array, int arrayIndex)
        {
            foreach (DictionaryEntry entry in table)
            {
                array[arrayIndex++] = new KeyValuePair<keyT, dataT>((keyT)entry.Key, (dataT)entry.Value);
            }
        }

        bool ICollection<KeyValuePair<keyT, dataT>>.IsReadOnly
        {
            get { return table.IsReadOnly; }
        }

        bool ICollection<KeyValuePair<keyT, dataT>>.Remove(KeyValuePair<keyT, dataT> item)
        {
            // The pair is removed only when both key and value match.
            return ((ICollection<KeyValuePair<keyT, dataT>>)this).Contains(item) && Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<keyT,dataT>> Members

        /// <summary>
        /// The iterator is deferred, so each cast happens as that entry is read, and changing the
        /// table during the loop makes the underlying Hashtable enumerator throw.
        /// </summary>
        IEnumerator<KeyValuePair<keyT, dataT>> IEnumerable<KeyValuePair<keyT, dataT>>.GetEnumerator()
        {
            foreach (DictionaryEntry entry in table)
            {
                yield return new KeyValuePair<keyT, dataT>((keyT)entry.Key, (dataT)entry.Value);
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Plain enumeration yields values only, while the generic and IDictionary enumerators
        /// yield key/value pairs.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return table.Values.GetEnumerator();
        }

        #endregion

        #region IDictionary Members

        void System.Collections.IDictionary.Add(object key, object value)
        {
            table.Add(key, value);
        }

        bool System.Collections.IDictionary.Contains(object key)
        {
            return table.Contains(key);
        }

        System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()
        {
            return table.GetEnumerator();
        }

        public bool IsFixedSize
        {
            get { return table.IsFixedSize; }
        }

        bool System.Collections.IDictionary.IsReadOnly
        {
            get { return table.IsReadOnly; }
        }

        System.Collections.ICollection System.Collections.IDictionary.Keys
        {
            get { return table.Keys; }
        }

        /// <summary>
        /// Unlike the generic Remove, this reports no result, and Hashtable ignores a key that is
        /// not present.
        /// </summary>
        void System.Collections.IDictionary.Remove(object key)
        {
            table.Remove(key);
        }

        System.Collections.ICollection System.Collections.IDictionary.Values
        {
            get { return table.Values; }
        }

        object System.Collections.IDictionary.this[object key]
        {
            get
            {
                return table[key];
            }
            set
            {
                table[key] = value;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Hashtable.CopyTo writes DictionaryEntry items, not KeyValuePair values, so the target
        /// array must accept that type.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            table.CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return table.IsSynchronized; }
        }


        /// <summary>
        /// Returns the inner table's lock object, so code locking on this and code locking on the
        /// table's SyncRoot share one lock.
        /// </summary>
        public object SyncRoot
        {
            get { return table.SyncRoot; }
        }

        #endregion
    }
}
