using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Unity.Views {
  /// <summary>
  /// Watches a sequence by its items, in order, so a list changed in place is seen as a change.
  /// onChange gets a copy of the items; a null sequence counts as empty.
  /// </summary>
  public class ObservableValueEnumerable<T> : IObservableValue {
    private T[] items;
    private Func<IEnumerable<T>> getter;
    private ObservableOneValueChange<IEnumerable<T>> onChange;

    /// <summary>
    /// The first read always fires onChange, as with ObservableValue.
    /// </summary>
    public static ObservableValueEnumerable<T> Create(Func<IEnumerable<T>> getter, ObservableOneValueChange<IEnumerable<T>> onChange = null) {
      var watcher = new ObservableValueEnumerable<T> {getter = getter, onChange = onChange};
      watcher.ForceUpdate();
      return watcher;
    }

    public bool Update() {
      var newItems = Read();
      if (items != null && items.SequenceEqual(newItems)) return false;
      items = newItems;
      onChange?.Invoke(newItems);
      return true;
    }

    /// <summary>
    /// Calls onChange even when the items are unchanged.
    /// </summary>
    public void ForceUpdate() {
      items = Read();
      onChange?.Invoke(items);
    }

    private T[] Read() {
      return getter.Invoke()?.ToArray() ?? Array.Empty<T>();
    }
  }
}
