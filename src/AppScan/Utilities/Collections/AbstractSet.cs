/*
 * Declares a generic set whose every ICollection<T> member, Clone and typed enumerator are
 * abstract, so subclasses pick the storage and the member comparison. The only body shown, the
 * non-generic GetEnumerator, forwards to the typed one, so a subclass writes its enumeration once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AppScan.Utilities.Collections
{
    /// <summary>
    /// The base of the set collections. Subclasses decide how members are stored and compared.
    /// </summary>
    public abstract class AbstractSet<T> : ICollection<T>, ICloneable
    {
        #region ICollection<T> Members

        public abstract void Add(T item);
        public abstract void Clear();
        public abstract bool Contains(T item);
        public abstract void CopyTo(T[] array, int arrayIndex);
        public abstract bool Remove(T item);
        public abstract int Count { get; }
        public abstract bool IsReadOnly { get; }

        #endregion

        #region ICloneable Members

        public abstract object Clone();

        #endregion

        #region IEnumerable<T> Members

        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
