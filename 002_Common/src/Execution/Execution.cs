using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Common {
  public static class Execution {
    /// <summary>
    /// A thrown exception is logged, then handed to onThrown, and not rethrown.
    /// </summary>
    public static void RunSafe(Action action, Action<Exception> onThrown = null) {
      try {
        action?.Invoke();
      } catch (Exception exception) {
        LogException(exception);
        onThrown?.Invoke(exception);
      }
    }

    /// <summary>
    /// A thrown exception is logged and onThrown's result returned instead (default without onThrown).
    /// </summary>
    public static T ApplySafe<T>(Func<T> func, Func<Exception, T> onThrown = null) {
      try {
        return func();
      } catch (Exception exception) {
        LogException(exception);
        return onThrown != null ? onThrown(exception) : default;
      }
    }

    /// <summary>
    /// Logs how long the action took, even when it throws, if it took at least minMilliseconds.
    /// </summary>
    public static void LogTime(string label, Action action, int minMilliseconds = 0) {
      var watch = Stopwatch.StartNew();
      try {
        action();
      } finally {
        if (watch.ElapsedMilliseconds >= minMilliseconds) Debug.Log($"{label}: {watch.ElapsedMilliseconds} ms");
      }
    }

    public static void LogException(Exception exception) => Debug.LogException(exception);
  }
}
