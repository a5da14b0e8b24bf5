// Stand-in for UnityEngine.Pool.ObjectPool: a stack of released objects handed out again before new ones are made.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// Get hands out the most recently released object before calling createFunc for a new one, and
    /// Release runs actionOnRelease, then keeps the object while fewer than maxSize are waiting and
    /// otherwise passes it to actionOnDestroy.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        private readonly Stack<T> inactive;
        private readonly Func<T> createFunc;
        private readonly Action<T> actionOnGet;
        private readonly Action<T> actionOnRelease;
        private readonly Action<T> actionOnDestroy;
        private readonly bool collectionCheck;
        private readonly int maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
            inactive = new Stack<T>(defaultCapacity);
        }

        public T Get()
        {
            var element = inactive.Count == 0 ? createFunc() : inactive.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>Takes the object back; past the maximum size it is destroyed instead of kept.</summary>
        public void Release(T element)
        {
            if (collectionCheck && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element);
            else actionOnDestroy?.Invoke(element);
        }

        public void Clear()
        {
            foreach (var element in inactive) actionOnDestroy?.Invoke(element);
            inactive.Clear();
        }
    }
}
