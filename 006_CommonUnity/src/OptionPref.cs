/*
 * Reads and writes one stored option of type T under a fixed key, falling back to a default when
 * nothing is stored. Enums are stored by name as strings. bool, int, float and string use the
 * matching OptionPrefs calls, and any other T throws on access.
 */
using System;
using UnityEngine;

namespace Common.Unity {
  /// <summary>
  /// 配置偏好
  /// </summary>
  public readonly struct OptionPref<T> {
    private readonly string key;
    private readonly T def;

    public T Value {
      get => Get();
      set => Set(value);
    }

    public OptionPref(string key, T def = default) {
      this.key = key;
      this.def = def;
    }

    /// <summary>
    /// Writes pending PlayerPrefs changes to storage for every key, not only this one.
    /// </summary>
    public void SaveOptionPrefs() {
      PlayerPrefs.Save();
    }

    private T Get() {
      T GetImpl(string key, T def) {
        // A stored name that is not a member of T makes Enum.Parse throw.
        if (typeof(T).IsEnum) return (T) Enum.Parse(typeof(T), OptionPrefs.GetString(key, Enum.GetName(typeof(T), def)));
        // The round trip through object is needed because a generic T cannot be cast directly to
        // bool, int, float or string.
        return Type.GetTypeCode(typeof(T)) switch {
          TypeCode.Boolean => (T) (object) OptionPrefs.GetBool(key, (bool) (object) def),
          TypeCode.Int32 => (T) (object) OptionPrefs.GetInt(key, (int) (object) def),
          TypeCode.Single => (T) (object) OptionPrefs.GetFloat(key, (float) (object) def),
          TypeCode.String => (T) (object) OptionPrefs.GetString(key, (string) (object) def),
          _ => throw new Exception("Unsupported type - " + typeof(T).FullName)
        };
      }
      return GetImpl(key, def);
    }

    private void Set(T value) {
      if (typeof(T).IsEnum) OptionPrefs.SetString(key, Enum.GetName(typeof(T), value));
      else switch (Type.GetTypeCode(typeof(T))) {
        case TypeCode.Boolean:
          OptionPrefs.SetBool(key, (bool) (object) value);
          break;
        case TypeCode.Int32:
          OptionPrefs.SetInt(key, (int) (object) value);
          break;
        case TypeCode.Single:
          OptionPrefs.SetFloat(key, (float) (object) value);
          break;
        case TypeCode.String:
          OptionPrefs.SetString(key, (string) (object) value);
          break;
        default:
          throw new Exception("Unsupported type - " + typeof(T).FullName);
      }
    }
  }
}
