namespace Common.Unity.Ext {
  /// <summary>
  /// Development logs: shown in the editor and in development builds, left out of release builds.
  /// </summary>
  public static class EditorDebug {
    public static void Log(object message) {
      if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log(message);
    }
  }
}
