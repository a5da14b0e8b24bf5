/*
 * Wraps a List<T> so that each IList member runs under one private mutex, making each single call
 * atomic across threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.Types
{
    /// <summary>
    /// A list behind one lock. Enumerating walks a copy taken under the lock, so the list may be
    /// changed inside a foreach over it.
    /// </summary>
    public class ConcurrentList<T> : IList<T>
    {
        private readonly List<T> values = new List<T>();
        /// <summary>
        /// Taken by every member; the inner list is never handed out, so nothing outside can reach
        /// it without this lock.
        /// </summary>
        private readonly object mutex = new object();

        public int Count
        {
            get
            {
                lock (mutex)
                    return values.Count;
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Each call locks on its own, so reading Count and then indexing are two separate steps,
        /// and another thread may change the list between them.
        /// </summary>
        public T this[int index]
        {
            get
            {
                lock (mutex)
                    return values[index];
            }
            set
            {
                lock (mutex)
                    values[index] = value;
            }
        }

        public void Add(T item)
        {
            lock (mutex)
                values.Add(item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // The whole range goes in under one lock, so other threads see none of it or all of
            // it; items is enumerated while the lock is held.
            lock (mutex)
                values.AddRange(items);
        }

        public void Insert(int index, T item)
        {
            lock (mutex)
                values.Insert(index, item);
        }

        public bool Remove(T item)
        {
            lock (mutex)
                return values.Remove(item);
        }

        public void RemoveAt(int index)
        {
            lock (mutex)
                values.RemoveAt(index);
        }

        /// <summary>
        /// The predicate runs under the lock, so it must not touch this list.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            lock (mutex)
                return values.RemoveAll(match);
        }

        public void Clear()
        {
            lock (mutex)
                values.Clear();
        }

        public bool Contains(T item)
        {
            lock (mutex)
                return values.Contains(item);
        }

        public int IndexOf(T item)
        {
            lock (mutex)
                return values.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (mutex)
                values.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            // Only the copy is taken under the lock and the walk runs outside it, so a foreach
            // sees the list as it stood when it began: with 3 items and one removed mid-loop, the
            // loop still yields all 3.
            lock (mutex)
                copy = values.ToArray();
            return ((IEnumerable<T>) copy).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
