using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Common.DI {
  /// <summary>
  /// Finds the instance of T: the one bound in Scope.Scene, else the one registered for the whole run,
  /// else, for a component type, the first T of the loaded scenes, active or not (a hidden prototype
  /// counts). Instances are keyed by the exact type they were registered as.
  /// </summary>
  public static class Dependency {
    private static readonly Dictionary<Type, List<Action<object>>> waiting = new Dictionary<Type, List<Action<object>>>();

    /// <summary>
    /// Registers for the whole run, replacing (and, if IDestroiable, telling) a previous instance.
    /// </summary>
    public static void Register<T>(T instance) => Scope.Global.Bind<T>().FromInstance(instance);

    public static void Unregister<T>() => Scope.Global.Unbind<T>();

    public static bool TryGet<T>(out T instance) {
      if (Scope.Scene.TryGet(out instance) || Scope.Global.TryGet(out instance)) return true;
      instance = typeof(Component).IsAssignableFrom(typeof(T))
        ? Object.FindObjectsOfType<Component>(true).Where(it => it != null).OfType<T>().FirstOrDefault()
        : default;
      return IsAlive(instance);
    }

    /// <summary>
    /// Default when there is none.
    /// </summary>
    public static T Get<T>() => GetOrDefault<T>();

    public static T GetOrDefault<T>(T defaultValue = default) => TryGet(out T instance) ? instance : defaultValue;

    public static bool Exists<T>() => TryGet<T>(out _);

    /// <summary>
    /// Runs at once when T exists; otherwise the handle is kept and runs once, when T is registered.
    /// </summary>
    public static void OnExists<T>(DependencyExistsHandle<T> handle) {
      if (TryGet(out T instance)) {
        handle(instance);
        return;
      }
      lock (waiting) {
        if (!waiting.TryGetValue(typeof(T), out var handles)) waiting[typeof(T)] = handles = new List<Action<object>>();
        handles.Add(it => handle((T)it));
      }
    }

    public static TResult Apply<TResult, T>(DependencyExistsApplyHandle<TResult, T> handle, TResult defaultValue = default) =>
      TryGet(out T instance) ? handle(instance) : defaultValue;

    /// <summary>
    /// A destroyed engine object counts as absent.
    /// </summary>
    internal static bool IsAlive(object instance) => instance is Object unityObject ? unityObject != null : instance != null;

    internal static void Registered<T>(T instance) {
      if (!IsAlive(instance)) return;
      List<Action<object>> handles;
      lock (waiting) {
        if (!waiting.Remove(typeof(T), out handles)) return;
      }
      handles.ForEach(handle => Execution.RunSafe(() => handle(instance)));
    }
  }
}
