using System;
using System.Collections.Generic;
using System.Linq;

namespace Common {
  /// <summary>
  /// A random source; one made with a seed gives the same draws for the same seed.
  /// </summary>
  public class GameRandom {
    public static readonly GameRandom Default = new GameRandom();
    private readonly Random random;

    public GameRandom() {
      random = new Random();
    }

    public GameRandom(uint seed) {
      random = new Random(unchecked((int)seed));
    }

    /// <summary>
    /// From min up to max excluded, as UnityEngine.Random.Range(int, int); min when max is not above it.
    /// </summary>
    public int Range(int min, int max) {
      if (max <= min) return min;
      lock (random) return random.Next(min, max);
    }

    public float Range(float min, float max) {
      lock (random) return min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>
    /// True with the given probability, 0 to 1.
    /// </summary>
    public bool IsTrue(float probability) => Range(0f, 1f) < probability;

    public T OneOf<T>(params T[] options) => options[Range(0, options.Length)];

    public T OneOfOrDefault<T>(params T[] options) => options == null || options.Length == 0 ? default : OneOf(options);

    public T OneOfEnumerable<T>(IEnumerable<T> options) => OneOfOrDefault(options?.ToArray());

    /// <summary>
    /// A new random version number, never equal to the current one.
    /// </summary>
    public uint Version(uint current) {
      uint next;
      do {
        lock (random) next = unchecked((uint)random.NextInt64());
      } while (next == current);
      return next;
    }
  }
}
