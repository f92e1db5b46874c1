/*
 * Implements a set of unique items by storing each item as a key of an IDictionary whose values
 * are all null, so membership, removal and counting go straight to the dictionary's key lookup
 * under its equality comparer. Subclasses can supply their own dictionary through the protected
 * constructor. Enumeration goes through a nested adapter that yields only the keys.
 */
using System;
using System.Collections.Generic;

namespace AppScan.Collections
{
    /// <summary>
    /// A set that supports the notion of uniqueness for items added to the set.  This one
    /// is based on the built-in Dictionary, so you can specify your own equality comparer
    /// </summary>
    public class DictionarySet<T> : AppScan.Utilities.Collections.AbstractSet<T>
    {
        /// <summary>
        /// Backing store: the items are the keys and every value is null. Subclasses read it
        /// directly.
        /// </summary>
        protected IDictionary<T, object> dict;

        public DictionarySet()
        {
            dict = new Dictionary<T, object>();
        }

        public DictionarySet(IEqualityComparer<T> comparer)
        {
            dict = new Dictionary<T, object>(comparer);
        }

        /// <summary>
        /// Uses the given dictionary as is, without copying, so the set and the caller share its
        /// contents.
        /// </summary>
        protected DictionarySet(IDictionary<T, object> dict)
        {
            this.dict = dict;
        }

        #region AbstractSet<T> Members

        /// <summary>
        /// Duplicates are ignored instead of throwing as Dictionary.Add would, so adding an equal
        /// item twice leaves Count at 1. A null item is rejected by the dictionary's key check.
        /// </summary>
        public override void Add(T item)
        {
            if (!dict.ContainsKey(item))
            {
                dict.Add(item, null);
            }
        }
        public override void Clear()
        {
            dict.Clear();
        }
        public override bool Contains(T item)
        {
            return dict.ContainsKey(item);
        }
        /// <summary>
        /// Items come out in the dictionary's key order, and the array must have room for Count
        /// items starting at arrayIndex.
        /// </summary>
        public override void CopyTo(T[] array, int arrayIndex)
        {
            dict.Keys.CopyTo(array, arrayIndex);
        }
        public override bool Remove(T item)
        {
            return dict.Remove(item);
        }
        public override int Count
        {
            get
            {
                return dict.Count;
            }
        }
        public override bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The copy is shallow: later adds or removes on either set leave the other unchanged, but
        /// both sets hold the same item objects.
        /// </summary>
        public override object Clone()
        {
            // Copies into a new Dictionary that uses the set's own comparer.
            return new DictionarySet<T>(new Dictionary<T, object>(dict, ((Dictionary<T, object>)dict).Comparer));
        }

        #endregion

        #region IEnumerable<T> Members

        public override IEnumerator<T> GetEnumerator()
        {
            return new Enumerator<T>(dict);
        }

        #endregion

        /// <summary>
        /// Adapts the dictionary's key/value enumerator so callers see only keys. MoveNext, Reset
        /// and Dispose pass straight through, so changing the set during enumeration behaves as it
        /// does for the dictionary.
        /// </summary>
        protected class Enumerator<E> : IEnumerator<E>
        {
            public Enumerator(IDictionary<E, object> dict)
            {
                dictEnum = dict.GetEnumerator();
            }

            private IEnumerator<KeyValuePair<E, object>> dictEnum;

            #region IEnumerator<T> Members

            E IEnumerator<E>.Current
            {
                get { return dictEnum.Current.Key; }
            }

            public void Dispose()
            {
                dictEnum.Dispose();
            }

            #endregion

            #region IEnumerator Members

            public bool MoveNext()
            {
                return dictEnum.MoveNext();
            }

            public void Reset()
            {
                dictEnum.Reset();
            }

            public object Current
            {
                get { return dictEnum.Current.Key; }
            }

            #endregion
        }
    }
}
