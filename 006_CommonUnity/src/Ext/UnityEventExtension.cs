using UnityEngine.Events;

namespace Common.Unity.Ext {
  public static class UnityEventExtension {
    /// <summary>
    /// Makes the action the event's only listener (added from code), replacing earlier ones.
    /// </summary>
    public static void SetSingleListener(this UnityEvent unityEvent, UnityAction action) {
      unityEvent.RemoveAllListeners();
      unityEvent.AddListener(action);
    }

    public static void SetSingleListener<T>(this UnityEvent<T> unityEvent, UnityAction<T> action) {
      unityEvent.RemoveAllListeners();
      unityEvent.AddListener(action);
    }
  }
}
