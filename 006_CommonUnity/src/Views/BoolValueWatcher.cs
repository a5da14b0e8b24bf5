/*
 * Tracks a bool and calls onChange when it changes, either by polling the getter in Update or
 * through a value pushed with Watch; ForceUpdate reads the getter and notifies unconditionally.
 */
using System;

namespace Common.Unity.Views {
  public class BoolValueWatcher {
    public bool Value { get; private set; }
    private Func<bool> getter;
    private ObservableBoolChange onChange;

    /// <summary>
    /// With a getter and triggerNewValue set, the callback fires once at creation, even when the
    /// getter returns false, the starting Value.
    /// </summary>
    public static BoolValueWatcher Create(Func<bool> getter = null, ObservableBoolChange onChange = null, bool triggerNewValue = true) {
      var watcher = new BoolValueWatcher {getter = getter, onChange = onChange};
      if (getter != null && triggerNewValue) watcher.ForceUpdate();
      return watcher;
    }

    /// <summary>
    /// 主动通知值
    /// </summary>
    /// <param name="newValue">新值</param>
    public void Watch(bool newValue) {
      if (newValue != Value) {
        Value = newValue;
        onChange?.Invoke(newValue);
      }
    }

    public void Update() {
      if (getter == null) return;
      var newValue = getter.Invoke();
      if (newValue != Value) {
        Value = newValue;
        onChange?.Invoke(newValue);
      }
    }

    public void ForceUpdate() {
      var newValue = getter.Invoke();
      Value = newValue;
      onChange?.Invoke(newValue);
    }
  }
}
