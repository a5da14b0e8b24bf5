using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Common.Unity.Ext {
  /// <summary>
  /// In the lookups of descendants by name, a name may be a path of names separated by '.', each
  /// one looked up among the descendants of the previous: "Buttons.Counter.Value".
  /// </summary>
  public static class TransformExtension {
    /// <summary>
    /// The nearest descendant with the name (breadth first), or null.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name) {
      var dot = name.IndexOf('.');
      if (dot > 0) {
        var head = parent.FindDeepChild(name.Substring(0, dot));
        var found = head ? head.FindDeepChild(name.Substring(dot + 1)) : null;
        if (found) return found;
      }
      var queue = new Queue<Transform>();
      queue.Enqueue(parent);
      while (queue.Count > 0) {
        var node = queue.Dequeue();
        for (var i = 0; i < node.childCount; i++) {
          var child = node.GetChild(i);
          if (child.name == name) return child;
          queue.Enqueue(child);
        }
      }
      return null;
    }

    /// <summary>
    /// Every descendant whose name is the given one, or starts with it when startsWith is set (so
    /// "Eye-Extra" also finds "Eye-Extra-2"), in hierarchy order.
    /// </summary>
    public static List<Transform> FindDeepChildAll(this Transform parent, string name, bool startsWith) {
      var result = new List<Transform>();
      var dot = name.LastIndexOf('.');
      if (dot > 0) {
        var head = parent.FindDeepChild(name.Substring(0, dot));
        if (head) Collect(head, name.Substring(dot + 1), startsWith, result);
      }
      if (result.Count == 0) Collect(parent, name, startsWith, result);
      return result;
    }

    public static bool TryFindDeepChild<T>(this Transform parent, string name, out T component) {
      var child = parent.FindDeepChild(name);
      if (child) return child.TryGetComponent(out component);
      component = default;
      return false;
    }

    /// <summary>
    /// Destroys the children that the filter accepts (all of them without a filter). They are
    /// detached first, so the transform holds only the kept ones right away.
    /// </summary>
    public static void Clear(this Transform transform, Func<Transform, bool> filter = null) {
      for (var i = transform.childCount - 1; i >= 0; i--) {
        var child = transform.GetChild(i);
        if (filter != null && !filter(child)) continue;
        child.SetParent(null, false);
        Object.Destroy(child.gameObject);
      }
    }

    /// <summary>
    /// Places the transform at position + offset in x and y; z is kept.
    /// </summary>
    public static void MoveTo(this Transform transform, Vector2 position, Vector2 offset = default) {
      transform.position = new Vector3(position.x + offset.x, position.y + offset.y, transform.position.z);
    }

    /// <summary>
    /// Moves the transform onto the pixel grid (see VectorExtension.SnapToPixel).
    /// </summary>
    public static void SnapToPixel(this Transform transform) {
      transform.position = transform.position.SnapToPixel();
    }

    private static void Collect(Transform node, string name, bool startsWith, List<Transform> result) {
      for (var i = 0; i < node.childCount; i++) {
        var child = node.GetChild(i);
        if (startsWith ? child.name.StartsWith(name) : child.name == name) result.Add(child);
        Collect(child, name, startsWith, result);
      }
    }
  }
}
