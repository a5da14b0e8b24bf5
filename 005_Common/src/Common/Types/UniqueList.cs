/*
 * Keeps an ordered list without duplicates, pairing a List for order and index access with a
 * HashSet for fast membership tests. Each mutation runs under one shared lock and updates both
 * collections together.
 */
using System.Collections;
using System.Collections.Generic;

namespace Common.Types
{
    public class UniqueList<T> : IList<T>
    {
        public IEnumerator<T> GetEnumerator()
        {
            // Walks a copy taken under the lock, so another thread may change the list meanwhile.
            lock (mutex)
                return new List<T>(values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(T item)
        {
            lock (mutex)
            {
                // HashSet.Add returns false for a duplicate, so a repeated item is silently
                // ignored and nothing is appended.
                if (uniqueValues.Add(item))
                {
                    values.Add(item);
                }
            }
        }

        public void Clear()
        {
            lock (mutex)
            {
                values.Clear();
                uniqueValues.Clear();
            }
        }

        public bool Contains(T item)
        {
            lock (mutex)
                return uniqueValues.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (mutex)
                values.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            lock (mutex)
            {
                // Membership is checked in the set first, so the linear List.Remove runs only when
                // the item is present.
                if (uniqueValues.Remove(item))
                {
                    values.Remove(item);
                    return true;
                }
            }
            return false;
        }

        public int Count
        {
            get
            {
                lock (mutex)
                    return values.Count;
            }
        }

        public bool IsReadOnly => false;

        public int IndexOf(T item)
        {
            lock (mutex)
                return values.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            lock (mutex)
            {
                // A duplicate is dropped rather than moved, so inserting an existing item at index
                // 0 leaves it at its old position.
                if (uniqueValues.Add(item))
                {
                    values.Insert(index, item);
                }
            }
        }

        public void RemoveAt(int index)
        {
            lock (mutex)
            {
                // Reads the item first so its set entry can be dropped; an out-of-range index
                // throws here, before either collection changes.
                var valueToRemove = values[index];
                values.RemoveAt(index);
                uniqueValues.Remove(valueToRemove);
            }
        }

        public T this[int index]
        {
            get
            {
                lock (mutex)
                {
                    return values[index];
                }
            }
            set
            {
                lock (mutex)
                {
                    // Read first, so a bad index throws before the set is touched.
                    var oldValue = values[index];
                    // Assigning any value already present, even the same one at this index,
                    // changes nothing; otherwise the non-null old value leaves the set and the new
                    // one takes the slot.
                    if (uniqueValues.Add(value))
                    {
                        if (oldValue != null)
                            uniqueValues.Remove(oldValue);
                        values[index] = value;
                    }
                }
            }
        }

        private readonly List<T> values = new List<T>();
        private readonly HashSet<T> uniqueValues = new HashSet<T>();
        /// <summary>
        /// A private lock object that every member locks on, so outside code cannot take this lock.
        /// </summary>
        private readonly object mutex = new object();
    }
}
