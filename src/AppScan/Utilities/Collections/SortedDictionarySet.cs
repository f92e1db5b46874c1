/*
 * Keeps the set's items ordered by an IComparer by backing the base set with a SortedDictionary,
 * so enumeration runs in comparer order and two items count as equal when the comparer returns
 * zero.
 */
using System.Collections.Generic;

namespace AppScan.Utilities.Collections
{
    public class SortedDictionarySet<T> : AppScan.Collections.DictionarySet<T>
    {
        public SortedDictionarySet(IComparer<T> comparer)
            : base(new SortedDictionary<T, object>(comparer))
        {
        }

        /// <summary>
        /// Copies the given entries into a new SortedDictionary instead of sharing them.
        /// </summary>
        protected SortedDictionarySet(IDictionary<T, object> dict, IComparer<T> comparer)
            : base(new SortedDictionary<T, object>(dict, comparer))
        {
        }

        public IComparer<T> Comparer
        {
            get
            {
                return ((SortedDictionary<T, object>)dict).Comparer;
            }
        }

        public override object Clone()
        {
            return new SortedDictionarySet<T>(dict, Comparer);
        }
    }
}
