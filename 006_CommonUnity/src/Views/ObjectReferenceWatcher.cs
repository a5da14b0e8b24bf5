/*
 * Tracks a reference of type T and calls onChange with the old and new values when the getter or
 * Watch yields a different object; ForceUpdate notifies unconditionally.
 */
using System;

namespace Common.Unity.Views {
  public class ObjectReferenceWatcher<T> {
    public T Value { get; private set; }
    private Func<T> getter;
    private ObservableObjectChange<T> onChange;

    public static ObjectReferenceWatcher<T> Create(Func<T> getter = null, ObservableObjectChange<T> onChange = null, bool triggerNewValue = true) {
      var watcher = new ObjectReferenceWatcher<T> {getter = getter, onChange = onChange};
      if (getter != null && triggerNewValue) watcher.ForceUpdate();
      return watcher;
    }

    /// <summary>
    /// 主动通知值
    /// </summary>
    /// <param name="newValue">新值</param>
    public void Watch(T newValue) {
      // Identity decides here, not Equals: two equal but distinct objects count as a change. For a
      // value-type T each argument is boxed separately, so every call counts as a change.
      if (!ReferenceEquals(newValue, Value)) {
        var oldValue = Value;
        Value = newValue;
        onChange?.Invoke(oldValue, newValue);
      }
    }

    public void Update() {
      if (getter == null) return;
      var newValue = getter.Invoke();
      if (!ReferenceEquals(newValue, Value)) {
        var oldValue = Value;
        Value = newValue;
        onChange?.Invoke(oldValue, newValue);
      }
    }

    public void ForceUpdate() {
      var newValue = getter.Invoke();
      var oldValue = Value;
      Value = newValue;
      onChange?.Invoke(oldValue, newValue);
    }
  }
}
