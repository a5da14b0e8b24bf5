using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Common.Types
{
    /// <summary>
    /// A thread-safe set over the keys of a ConcurrentDictionary. Enumerating does not lock, so
    /// the set may change while it is read; null items are not allowed.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        private readonly ConcurrentDictionary<T, byte> items = new ConcurrentDictionary<T, byte>();

        public int Count => items.Count;

        /// <summary>
        /// Returns false when the item was already in the set.
        /// </summary>
        public bool Add(T item) => items.TryAdd(item, 0);

        public bool TryRemove(T item) => items.TryRemove(item, out _);

        public bool Contains(T item) => items.ContainsKey(item);

        public void Clear() => items.Clear();

        public IEnumerator<T> GetEnumerator() => items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
