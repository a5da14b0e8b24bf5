/*
 * Tech tree cost factors, one entry per resource. Lookups use the first entry whose resource
 * matches and fall back to 1 or 0.5 when none does.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.DataTypes.Story {
  [Serializable]
  public class StoryUniverseTechTreeCostFactor {
    [SerializeField]
    private StoryResource resource;
    public StoryResource Resource => resource;

    [SerializeField]
    private float factor = 1f;
    public float Factor => factor;

    [SerializeField]
    private float secondaryFactor = .5f;
    public float SecondaryFactor => secondaryFactor;
  }

  [Serializable]
  public class StoryUniverseTechTree {
    [SerializeField]
    private StoryUniverseTechTreeCostFactor[] factors;
    public StoryUniverseTechTreeCostFactor[] Factors => factors;

    public float GetFactorFor(StoryResource resource) {
      // If several entries share a resource, only the first counts. A resource with no entry gives
      // 1.
      return factors.FirstOrDefault(f => f.Resource == resource)?.Factor ?? 1f;
    }
    public float GetSecondaryFactorFor(StoryResource resource) {
      // The fallback 0.5 matches the field's default, so a missing entry behaves like an entry
      // left at its defaults.
      return factors.FirstOrDefault(f => f.Resource == resource)?.SecondaryFactor ?? .5f;
    }
  }
}
