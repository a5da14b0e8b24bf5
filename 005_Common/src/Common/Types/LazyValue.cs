using System;

namespace Common.Types
{
    /// <summary>
    /// Lazy value that helps compute a value exactly from the place where it is needed (to prevent something pre- or pro-emptive)
    /// </summary>
    /// 
    /// <typeparam name="T">Lazy value type</typeparam>
    public class LazyValue<T>
    {
        /// <summary>
        /// A null result counts as not yet computed, so _onGet runs again on every access until it
        /// returns non-null.
        /// </summary>
        private T _value;
        private readonly Func<T> _onGet;

        /// <summary>
        /// For value types `_value` is never null, so _onGet is never called and Get returns
        /// default. Exists is then always true.
        /// </summary>
        public T Get => _value ?? (_value = _onGet());
        public bool Exists => _value != null;

        public LazyValue(Func<T> onGet)
        {
            _onGet = onGet;
        }
    }
}
