/*
 * Lets any string log itself through Unity's Debug.Log, written as message.Log().
 */
using UnityEngine;

namespace Common.Unity.Ext {
  public static class LogExtension {
    public static void Log(this string message) {
      Debug.Log(message);
    }
  }
}
