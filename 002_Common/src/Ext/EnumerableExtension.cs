using System.Collections.Generic;
using System.Linq;
using Random = Unity.Mathematics.Random;

namespace Common.Ext {
  public static class EnumerableExtension {
    public static string JoinToString<T>(this IEnumerable<T> items, string separator) {
      return string.Join(separator, items);
    }

    /// <summary>
    /// A shuffled copy of the items; the source is left as it is.
    /// </summary>
    public static List<T> Randomized<T>(this IEnumerable<T> items) {
      var list = items?.ToList() ?? new List<T>();
      for (var i = list.Count - 1; i > 0; i--) {
        var j = GameRandom.Default.Range(0, i + 1);
        (list[i], list[j]) = (list[j], list[i]);
      }
      return list;
    }

    /// <summary>
    /// Shuffles the list in place with the given random, so the same seed gives the same order.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, Random random) {
      for (var i = list.Count - 1; i > 0; i--) {
        var j = random.NextInt(i + 1);
        (list[i], list[j]) = (list[j], list[i]);
      }
    }
  }
}
