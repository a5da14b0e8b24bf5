using System;
using System.Collections.Generic;
using System.Linq;

namespace Common {
  /// <summary>
  /// A weighted dice: a facet comes up with odds weight / sum of weights, and a value given twice adds
  /// up its weights. Facets of weight 0 or less are not added. An empty dice rolls default.
  /// </summary>
  public class GameDice<T> {
    private readonly List<(T value, int weight)> facets = new List<(T, int)>();

    /// <summary>
    /// Values and their weights in pairs: Of(2, 1, 3, 2) rolls 2 with weight 1 and 3 with weight 2.
    /// </summary>
    public static GameDice<T> Of(params object[] valueWeightPairs) {
      var dice = new GameDice<T>();
      for (var i = 0; i + 1 < valueWeightPairs.Length; i += 2) {
        dice.Facet((T)valueWeightPairs[i], Convert.ToInt32(valueWeightPairs[i + 1]));
      }
      return dice;
    }

    public GameDice<T> Facet(T value, int weightFactor) {
      if (weightFactor > 0) facets.Add((value, weightFactor));
      return this;
    }

    public void RemoveFacet(T value) => facets.RemoveAll(it => EqualityComparer<T>.Default.Equals(it.value, value));

    public bool IsEmpty() => facets.Count == 0;

    public T Roll() {
      var roll = GameRandom.Default.Range(0, facets.Sum(it => it.weight));
      foreach (var (value, weight) in facets) {
        if (roll < weight) return value;
        roll -= weight;
      }
      return default;
    }
  }
}
