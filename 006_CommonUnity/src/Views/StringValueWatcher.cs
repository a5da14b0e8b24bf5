/*
 * Tracks a string and calls onChange with the old and new values when the getter or Watch yields
 * different text; ForceUpdate notifies unconditionally.
 */
using System;

namespace Common.Unity.Views {
  public class StringValueWatcher {
    public string Value { get; private set; }
    private Func<string> getter;
    private ObservableStringChange onChange;

    /// <summary>
    /// A getter always triggers one callback at creation, with null as the old value, since there
    /// is no triggerNewValue option here.
    /// </summary>
    public static StringValueWatcher Create(Func<string> getter = null, ObservableStringChange onChange = null) {
      var watcher = new StringValueWatcher {getter = getter, onChange = onChange};
      if (getter != null) watcher.ForceUpdate();
      return watcher;
    }

    /// <summary>
    /// 主动通知值
    /// </summary>
    /// <param name="newValue">新值</param>
    public void Watch(string newValue) {
      // String == compares contents, so a new but equal string is not a change, while "" after
      // null is one.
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
