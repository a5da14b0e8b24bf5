using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Ext {
  public static class Utils {
    /// <summary>
    /// A coroutine that runs the action once, after time seconds of scaled time:
    /// StartCoroutine(Utils.SetTimeout(action, 0.5f)).
    /// </summary>
    public static IEnumerator SetTimeout(Action action, float time) {
      yield return new WaitForSeconds(time);
      action?.Invoke();
    }

    /// <summary>
    /// As SetTimeout, but the action is skipped when the behaviour has been destroyed meanwhile.
    /// </summary>
    public static IEnumerator SetTimeout(this MonoBehaviour behaviour, Action action, float time) {
      yield return new WaitForSeconds(time);
      if (behaviour) action?.Invoke();
    }

    public static T GetComponentOrCreate<T>(this GameObject gameObject) where T : Component {
      return gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();
    }

    /// <summary>
    /// True when the world position is within the camera's view, widened by bias (world units)
    /// on each side, or narrowed by a negative bias.
    /// </summary>
    public static bool InCameraView(this Camera camera, Vector2 position, Vector2 bias = default) {
      var depth = camera.WorldToScreenPoint(position).z;
      var min = camera.ScreenToWorldPoint(new Vector3(0, 0, depth));
      var max = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth, camera.pixelHeight, depth));
      return position.x >= min.x - bias.x && position.x <= max.x + bias.x
             && position.y >= min.y - bias.y && position.y <= max.y + bias.y;
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action) {
      if (items == null) return;
      foreach (var item in items) action(item);
    }
  }
}
