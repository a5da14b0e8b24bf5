/*
 * Pairs a value with a long key and compares by that key alone. Equal keys compare as equal
 * whatever the values, and a null comparand sorts before any item.
 */
using System;

namespace Common.Types
{
    public class SortableItem<T> : IComparable<SortableItem<T>>
    {
        public readonly long SortingOrder;
        public readonly T Value;

        public SortableItem(T value, long sortingOrder)
        {
            Value = value;
            SortingOrder = sortingOrder;
        }
        
        public int CompareTo(SortableItem<T> other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (other is null) return 1;
            return SortingOrder.CompareTo(other.SortingOrder);
        }
    }
}
