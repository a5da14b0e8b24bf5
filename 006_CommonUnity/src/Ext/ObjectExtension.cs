namespace Common.Unity.Ext {
  public static class ObjectExtension {
    /// <summary>
    /// The object's name (an asset's file name), or null for a missing or destroyed object.
    /// </summary>
    public static string GetName(this UnityEngine.Object obj) {
      return obj ? obj.name : null;
    }

    public static void SetName(this UnityEngine.Object obj, string name) {
      obj.name = name;
    }
  }
}
