/*
 * Tracks an int and calls onChange with the old and new values when it changes, either by polling
 * the getter in Update or through Watch; ForceUpdate notifies even when nothing changed.
 */
using System;

namespace Common.Unity.Views {
  public class IntValueWatcher {
    public int Value { get; private set; }
    private Func<int> getter;
    private ObservableIntChange onChange;

    public static IntValueWatcher Create(Func<int> getter = null, ObservableIntChange onChange = null, bool triggerNewValue = true) {
      var watcher = new IntValueWatcher {getter = getter, onChange = onChange};
      if (getter != null && triggerNewValue) watcher.ForceUpdate();
      return watcher;
    }

    /// <summary>
    /// Seeds Value without notifying; with no getter, Update does nothing and only Watch changes
    /// the value.
    /// </summary>
    public static IntValueWatcher Create(int initValue, ObservableIntChange onChange = null) {
      return new IntValueWatcher {Value = initValue, onChange = onChange};
    }
    
    /// <summary>
    /// 主动通知值
    /// </summary>
    /// <param name="newValue">新值</param>
    public void Watch(int newValue) {
      // Starting from 3, Watch(5) calls onChange(3, 5); a second Watch(5) does nothing.
      if (newValue != Value) {
        var oldValue = Value;
        Value = newValue;
        onChange?.Invoke(oldValue, newValue);
      }
    }
    
    public void Update() {
      if (getter == null) return;
      var newValue = getter.Invoke();
      if (newValue != Value) {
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
