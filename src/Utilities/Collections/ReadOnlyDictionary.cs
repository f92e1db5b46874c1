/*
 * Exposes an existing dictionary through the IDictionary interface while refusing all changes.
 * Lookups, counts, copying and enumeration pass straight to the wrapped dictionary, and every
 * mutating member throws NotSupportedException. The wrapper holds a reference rather than a copy,
 * so changes made through the original dictionary show up here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.Collections
{
    public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private IDictionary<TKey, TValue> dictionary;
        
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // A null dictionary is rejected at once, so no other member needs its own null check.
            if (dictionary == null) throw new ArgumentNullException();
           
            this.dictionary = dictionary;
        }
        #region IDictionary<TKey,TValue> Members

        public void Add(TKey key, TValue value)
        {
            throw new NotSupportedException("The dictionary is read-only.");
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns the wrapped dictionary's own key collection, so whether that collection rejects
        /// changes depends on the wrapped type.
        /// </summary>
        public ICollection<TKey> Keys
        {
          get { return dictionary.Keys; }
        }

        public bool Remove(TKey key)
        {
            throw new NotSupportedException("The dictionary is read-only.");
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
              get { return dictionary.Values; }
        }

        public TValue this[TKey key]
        {
            get
            {
                // For a Dictionary, a missing key throws KeyNotFoundException, whereas TryGetValue
                // returns false instead.
                return dictionary[key];
            }
            // The setter exists to satisfy IDictionary, and assigning always throws.
            set
            {
                throw new NotSupportedException("The dictionary is read-only.");
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException("The dictionary is read-only.");
        }

        public void Clear()
        {
            throw new NotSupportedException("The dictionary is read-only.");
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Matches both the key and the value of the pair, as the wrapped dictionary defines
            // it.
            return dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            dictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return dictionary.Count; }
        }

        public bool IsReadOnly
        {
            // Reports true even though the wrapped dictionary may itself be writable.
            get { return true; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            throw new NotSupportedException("The dictionary is read-only.");
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration yields the same KeyValuePair items as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.GetEnumerator();
        }

        #endregion
    }
}
