using System;

namespace Common.Ext {
  /// <summary>
  /// Kotlin-like scope functions for chaining on an expression such as an object initializer.
  /// </summary>
  public static class ScopeExtension {
    /// <summary>
    /// Runs the action on the value and returns the value, to keep chaining.
    /// </summary>
    public static T Also<T>(this T value, Action<T> action) {
      action(value);
      return value;
    }

    /// <summary>
    /// Hands the value to the action, ending the chain.
    /// </summary>
    public static void Let<T>(this T value, Action<T> action) {
      action(value);
    }
  }
}
