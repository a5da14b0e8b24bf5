using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityScene = UnityEngine.SceneManagement.Scene;

namespace Common.DI {
  /// <summary>
  /// Instances bound by type. A Scene binding lasts until its scene unloads: the component's own scene,
  /// else the scene active when it was bound. IDestroiable instances are told when they leave.
  /// </summary>
  public class Scope {
    public static readonly Scope Scene = new Scope();
    internal static readonly Scope Global = new Scope();
    private readonly Dictionary<Type, (object instance, int scene)> bindings = new Dictionary<Type, (object, int)>();

    static Scope() {
      SceneManager.sceneUnloaded += unloaded => Scene.Clear(unloaded);
    }

    public Binding<T> Bind<T>() => new Binding<T>(this);

    public bool IsBinded<T>() => TryGet<T>(out _);

    public void Unbind<T>() {
      (object instance, int scene) binding;
      lock (bindings) {
        if (!bindings.Remove(typeof(T), out binding)) return;
      }
      Release(binding.instance);
    }

    /// <summary>
    /// Drops the bindings of an unloaded scene; called on SceneManager.sceneUnloaded.
    /// </summary>
    public void Clear(UnityScene unloaded) {
      List<Type> types;
      List<object> gone;
      lock (bindings) {
        types = bindings.Where(it => it.Value.scene == unloaded.handle).Select(it => it.Key).ToList();
        gone = types.Select(type => bindings[type].instance).Distinct().ToList();
      }
      // Each is told while the scene's other services are still bound, as one may reach another on leaving.
      gone.ForEach(Release);
      lock (bindings) {
        types.ForEach(type => bindings.Remove(type));
      }
    }

    internal bool TryGet<T>(out T instance) {
      object found = null;
      lock (bindings) {
        if (bindings.TryGetValue(typeof(T), out var binding)) found = binding.instance;
      }
      var alive = Dependency.IsAlive(found);
      instance = alive ? (T)found : default;
      return alive;
    }

    private void Put<T>(T instance) {
      var scene = instance is Component component ? component.gameObject.scene : SceneManager.GetActiveScene();
      object old = null;
      lock (bindings) {
        if (bindings.TryGetValue(typeof(T), out var binding)) old = binding.instance;
        bindings[typeof(T)] = (instance, scene.handle);
      }
      if (!ReferenceEquals(old, instance)) Release(old);
      Dependency.Registered(instance);
    }

    private static void Release(object instance) {
      if (instance is IDestroiable destroiable) Execution.RunSafe(destroiable.OnDestroyInstance);
    }

    public readonly struct Binding<T> {
      private readonly Scope scope;

      internal Binding(Scope scope) {
        this.scope = scope;
      }

      public void FromInstance(T instance) => scope.Put(instance);
    }
  }
}
