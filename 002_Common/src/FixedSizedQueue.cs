using System.Collections.Concurrent;

namespace Common
{
    /// <summary>
    /// A thread-safe queue that keeps only the newest items up to its limit: an Enqueue past the
    /// limit drops the oldest. A limit of 0 or less keeps nothing.
    /// </summary>
    public class FixedSizedQueue<T>
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly int limit;

        public FixedSizedQueue(int limit)
        {
            this.limit = limit;
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            while (queue.Count > limit)
                queue.TryDequeue(out _);
        }

        /// <summary>
        /// Oldest first.
        /// </summary>
        public T[] ToArray() => queue.ToArray();
    }
}
