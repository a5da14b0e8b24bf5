using System;
using System.Collections.Generic;

namespace Common.Unity.Views {
  /// <summary>
  /// Holds the last value seen, read from a getter on Update or pushed through Set, and calls
  /// onChange when a new one differs from it (by Equals unless a comparer is given).
  /// </summary>
  public class ObservableValue<T> : IObservableValue {
    public T Value { get; private set; }
    private Func<T> getter;
    private ObservableValueChange<T> onChange;
    private ObservableComparer<T> comparer;
    private ObservableCompier<T> copier;

    public ObservableValue(T value) {
      Value = value;
    }

    /// <summary>
    /// Same as the overload below with its defaults; having no optional parameters, it wins a
    /// two-argument call, which is what lets the other one name its getter differently.
    /// </summary>
    public static ObservableValue<T> Create(Func<T> effect, ObservableOneValueChange<T> onChange) {
      return Create(effect, onChange, true);
    }

    public static ObservableValue<T> Create(Func<T> getter, ObservableOneValueChange<T> onChange, bool triggerNewValue = true,
                                            ObservableComparer<T> comparer = null, ObservableCompier<T> copier = null) {
      var change = onChange == null ? null : (ObservableValueChange<T>) ((value, _) => onChange(value));
      return Create(getter, change, triggerNewValue, comparer, copier);
    }

    /// <summary>
    /// The copier, when given, makes the copy that later values are compared against, for values
    /// that change in place.
    /// </summary>
    public static ObservableValue<T> Create(Func<T> effect, ObservableValueChange<T> onChange, bool triggerNewValue = true,
                                            ObservableComparer<T> comparer = null, ObservableCompier<T> copier = null) {
      var observable = new ObservableValue<T>(default) {getter = effect, onChange = onChange, comparer = comparer, copier = copier};
      if (effect != null && triggerNewValue) observable.ForceUpdate();
      return observable;
    }

    /// <summary>
    /// No getter: Update does nothing and the value changes only through Set, Watch or IfNewValue.
    /// The start value has a type parameter of its own so that Create(null, ...) is not ambiguous:
    /// null infers no type, so the getter overload takes it, with the same result.
    /// </summary>
    public static ObservableValue<T> Create<TValue>(TValue initValue, ObservableOneValueChange<T> onChange) where TValue : T {
      return new ObservableValue<T>(initValue) {onChange = onChange == null ? null : (value, _) => onChange(value)};
    }

    /// <summary>
    /// Reads the getter; the bool reports whether the value changed and onChange ran.
    /// </summary>
    public bool Update() {
      return getter != null && Set(getter.Invoke());
    }

    /// <summary>
    /// Calls onChange even when the value is unchanged; without a getter it repeats the current value.
    /// </summary>
    public void ForceUpdate() {
      Change(getter != null ? getter.Invoke() : Value);
    }

    public bool Set(T newValue) {
      if (comparer?.Invoke(Value, newValue) ?? EqualityComparer<T>.Default.Equals(Value, newValue)) return false;
      Change(newValue);
      return true;
    }

    /// <summary>
    /// 主动通知值
    /// </summary>
    /// <param name="newValue">新值</param>
    public void Watch(T newValue) {
      Set(newValue);
    }

    /// <summary>
    /// Calls onNewValue, after onChange, only when newValue differs from the held value.
    /// </summary>
    public bool IfNewValue(T newValue, ObservableOneValueChange<T> onNewValue) {
      if (!Set(newValue)) return false;
      onNewValue?.Invoke(newValue);
      return true;
    }

    private void Change(T newValue) {
      var oldValue = Value;
      Value = copier != null ? copier.Invoke(newValue) : newValue;
      onChange?.Invoke(newValue, oldValue);
    }
  }
}
