/*
 * Defines an observable-value interface whose Update returns a bool, delegate shapes for change
 * callbacks, and comparer and copier delegates.
 */
namespace Common.Unity.Views
{
  /// <summary>
  /// Observable value helpers along with a set of common callback types.
  /// </summary>
  public interface IObservableValue
  {
    bool Update();
  }

  public delegate void ObservableObjectChange<in T>(T oldValue, T newValue);
  public delegate void ObservableBoolChange(bool newValue);
  public delegate void ObservableIntChange(int oldValue, int newValue);
  public delegate void ObservableULongChange(ulong oldValue, ulong newValue);
  public delegate void ObservableStringChange(string oldValue, string newValue);
  public delegate void ObservableOneValueChange<in T>(T value);
  /// <summary>
  /// Unlike the typed change delegates above, this one takes the current value first and oldValue
  /// second.
  /// </summary>
  public delegate void ObservableValueChange<in T>(T value, T oldValue);

  public enum ObservableValueCompareMethod
  {
    Universal,
    Bool,
    Int,
    Long,
    String
  }

  public delegate bool ObservableComparer<in T>(T value, T newValue);

  public delegate T ObservableCompier<T>(T original);
}
