using System;

namespace Common.Unity.Views {
  /// <summary>
  /// Passes the old and new value to onChange; the value starts at 0.
  /// </summary>
  public class ULongValueWatcher {
    public ulong Value { get; private set; }
    private Func<ulong> getter;
    private ObservableULongChange onChange;

    public static ULongValueWatcher Create(Func<ulong> getter = null, ObservableULongChange onChange = null, bool triggerNewValue = true) {
      var watcher = new ULongValueWatcher {getter = getter, onChange = onChange};
      if (getter != null && triggerNewValue) watcher.ForceUpdate();
      return watcher;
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

    /// <summary>
    /// Requires a getter; fires onChange even when equal, so the first call with 0 gives (0, 0).
    /// </summary>
    public void ForceUpdate() {
      var newValue = getter.Invoke();
      var oldValue = Value;
      Value = newValue;
      onChange?.Invoke(oldValue, newValue);
    }
  }
}
