using System.Collections.Generic;

namespace Common.Ext {
  public static class DictionaryExtension {
    /// <summary>
    /// The value of the key, after storing a new one (an empty list, a zero…) when it was missing.
    /// </summary>
    public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new() {
      if (!dictionary.TryGetValue(key, out var value)) dictionary[key] = value = new TValue();
      return value;
    }
  }
}
