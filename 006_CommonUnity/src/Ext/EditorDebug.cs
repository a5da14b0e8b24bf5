using System.Diagnostics;

namespace Common.Unity.Ext {
  /// <summary>
  /// Logs meant for the Unity editor: the calls are compiled only where UNITY_EDITOR is defined.
  /// </summary>
  public static class EditorDebug {
    [Conditional("UNITY_EDITOR")]
    public static void Log(object message) => UnityEngine.Debug.Log(message);
  }
}
