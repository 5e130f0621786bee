/*
 * A thread-safe set built on ConcurrentDictionary, where the items are the keys and every value is
 * null. Enumerating yields the keys.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace System.Collections.Concurrent
{
    public class ConcurrentCollection<T> : ConcurrentDictionary<T, object>,  IEnumerable<T>
    {
    #region IEnumerable Members

        public new IEnumerator<T> GetEnumerator()
        {
            return Keys.GetEnumerator();
        }

    #endregion
        public void Add(T item)
        {
            // A duplicate is ignored without error, and the TryAdd result is discarded.
            TryAdd(item, null);
        }

        public bool Remove(T item)
        {
            object obj;
            return TryRemove(item, out obj);
        }

        public bool Contains(T item)
        {
            return ContainsKey(item);
        }
    }

}
