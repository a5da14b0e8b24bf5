/*
 * Observable value that calls every bound handler with the new and the previous value on each set,
 * even when the two are equal. Handlers run only on later sets, so bind before assigning. The Bind
 * methods return this, so bindings can be chained.
 */
using System;
using UnityEngine;

namespace Common.UX.View {
  public class ViewValue<T> {
    T value;
    public T Value {
      get => value;
      set {
        var oldValue = this.value;
        this.value = value;
        Notify(oldValue);
      }
    }

    protected event Action<T, T> OnChange;

    private void Notify(T oldValue) {
      OnChange?.Invoke(this.value, oldValue);
    }

    public ViewValue<T> BindActive(MonoBehaviour component) {
      if (component) {
        return BindActive(component.gameObject);
      }
      return this;
    }

    public ViewValue<T> BindActive(Transform transform) {
      if (transform) {
        return BindActive(transform.gameObject);
      }
      return this;
    }

    public ViewValue<T> BindActive(RectTransform rectTransform) {
      if (rectTransform) {
        return BindActive(rectTransform.gameObject);
      }
      return this;
    }

    public ViewValue<T> BindActive(GameObject gameObject) {
      if (gameObject) {
        // Shows the object only for non-null values. For a value type T this test is true for
        // every value.
        OnChange += (val, oldVal) => { gameObject.SetActive(val != null); };
      }

      return this;
    }

    public ViewValue<T> Bind(Action<T> onChange) {
      OnChange += (val, oldVal) => { onChange?.Invoke(val); };
      return this;
    }

    public ViewValue<T> Bind(Action<T, T> onChange) {
      OnChange += onChange;
      return this;
    }

    /// <summary>
    /// Two-way link. onInChange receives model changes, and onOutChange gets a setter for pushing
    /// outside changes in. The sameChange flag stops a pushed value from echoing back into
    /// onInChange, and finally resets the flag even if a handler throws.
    /// </summary>
    public ViewValue<T> BindInOut(Action<T> onInChange, Action<Action<T>> onOutChange) {
      bool sameChange = false;
      Bind(obj => {
        if (sameChange)
          return;

        sameChange = true;
        try {

          onInChange?.Invoke(obj);
        }
        finally {
          sameChange = false;
        }
      });
      onOutChange(a => {
        sameChange = true;
        try {

          Value = a;
        }
        finally {
          sameChange = false;
        }
      });
      return this;
    }
  }
}
