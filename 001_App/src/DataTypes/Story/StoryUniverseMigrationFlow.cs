/*
 * Migration settings: a base visitor capacity, boost factors indexed by block boost level, and the
 * resource tied to that level.
 */
using System;
using UnityEngine;

namespace App.DataTypes.Story {
  [Serializable]
  public class StoryUniverseMigrationFlow {
    [SerializeField]
    private float baseVisitorCapacity = 0f;
    public float BaseVisitorCapacity => baseVisitorCapacity;

    [SerializeField]
    private float[] blockBoostLevelFactors = Array.Empty<float>();

    public float[] BlockBoostLevelFactors => blockBoostLevelFactors;

    [SerializeField]
    private StoryResource blockBoostLevelResource;
    public StoryResource BlockBoostLevelResource => blockBoostLevelResource;

    public float GetFactorByLevel(int level) {
      // An out-of-range level is neutral. With factors [1.2, 1.5], level 1 gives 1.5, while level
      // 2 and level -1 both give 1.
      if (level is < 0 || level >= blockBoostLevelFactors.Length) {
        return 1f;
      }

      return blockBoostLevelFactors[level];
    }
  }
}
