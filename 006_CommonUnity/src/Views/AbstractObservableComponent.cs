/*
 * Lets a component register getters with render callbacks, and polls every registered
 * ObservableValue once per Update. Values are boxed as object, and the typed overloads cast them
 * back to T before calling render.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Common.Unity.Views {
  public abstract class AbstractObservableComponent : AbstractComponent {
    private readonly List<ObservableValue<object>> observableValues = new List<ObservableValue<object>>();

    protected void DefineObservableValue<T>(Func<T> getter, Action render) {
      var watcher = ObservableValue<object>.Create(() => getter.Invoke(), _ => { render?.Invoke(); });
      observableValues.Add(watcher);
    }

    protected void DefineObservableValue<T>(Func<T> getter, Action<T> render) {
      var watcher = ObservableValue<object>.Create(() => getter.Invoke(),
        o => { render?.Invoke((T) o); });
      observableValues.Add(watcher);
    }

    protected void DefineObservableValue<T>(Func<T> getter, Action<T, T> render) {
      var watcher = ObservableValue<object>.Create(() => getter.Invoke(), (o, n) => { render?.Invoke((T) o, (T) n); });
      observableValues.Add(watcher);
    }

    /// <summary>
    /// Subclasses that override Update must call base.Update(), or the registered values stop being
    /// polled.
    /// </summary>
    protected virtual void Update() {
      foreach (var observableValue in observableValues) observableValue.Update();
    }
  }
}
