using UnityEngine;

namespace Common {
  /// <summary>
  /// The one T of the scene. Awake takes the first instance and OnDestroy lets it go; a subclass that
  /// declares its own Awake hides this one, so Current, while it has none, looks up the scene's T, active
  /// or not.
  /// </summary>
  public abstract class SingletonPerScene<T> : MonoBehaviour where T : SingletonPerScene<T> {
    private static T current;

    public static T Current {
      get {
        if (!current) current = FindObjectOfType<T>(true);
        return current;
      }
    }

    public static bool Exists => Current != null;

    protected virtual void Awake() {
      if (!current) current = (T)this;
    }

    protected virtual void OnDestroy() {
      if (current == this) current = null;
    }
  }
}
