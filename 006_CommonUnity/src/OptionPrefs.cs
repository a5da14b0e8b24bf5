/*
 * Static wrappers over Unity's PlayerPrefs, in which each getter takes a default that is returned
 * when the key is not set.
 */
using UnityEngine;

namespace Common.Unity {
  /// <summary>
  /// Typed access to PlayerPrefs; a bool is kept as the int 1 or 0. Changes reach the disk on Save.
  /// </summary>
  public static class OptionPrefs {
    public static bool GetBool(string key, bool def = false) {
      // Any stored int other than 0 reads as true, so a key set to 5 with SetInt also reads true;
      // the default is passed in as 1 or 0.
      return PlayerPrefs.GetInt(key, def ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value) {
      PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static int GetInt(string key, int def = 0) {
      return PlayerPrefs.GetInt(key, def);
    }

    public static void SetInt(string key, int value) {
      PlayerPrefs.SetInt(key, value);
    }

    public static float GetFloat(string key, float def = 0f) {
      return PlayerPrefs.GetFloat(key, def);
    }

    public static void SetFloat(string key, float value) {
      PlayerPrefs.SetFloat(key, value);
    }

    public static string GetString(string key, string def = "") {
      return PlayerPrefs.GetString(key, def);
    }

    public static void SetString(string key, string value) {
      PlayerPrefs.SetString(key, value);
    }

    public static void Save() {
      PlayerPrefs.Save();
    }
  }
}
