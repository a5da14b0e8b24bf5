/*
 * Serializable min and max pairs, set in the inspector, with random sampling and inclusive
 * containment checks. The float version returns max when the bounds differ by less than 0.0001.
 * The int version adds 1 to max, because Unity's integer Range excludes its upper bound.
 */
using System;
using UnityEngine;

namespace Common.Types
{
    [Serializable]
    public struct RangeFloatValue : IRangeValue<float>
    {
        [SerializeField] public float min;
        [SerializeField] public float max;

        public float avg => (min + max) / 2;

        public float GetRandom()
        {
            if (Math.Abs(min - max) < .0001f)
            {
                return max;
            }
            return UnityEngine.Random.Range(min, max);
        }

        public bool IsZero()
        {
            return Math.Abs(min) < 0.0001f && Math.Abs(max) < 0.0001f;
        }

        public bool Contains(float value)
        {
            return value >= min && value <= max;
        }
    }

    [Serializable]
    public struct RangeValue : IRangeValue<int>
    {
        [SerializeField] public int min;
        [SerializeField] public int max;

        public int GetRandom()
        {
            if (min == max)
            {
                return max;
            }
            // For example, min 1 and max 3 calls Range(1, 4), which can return 1, 2 or 3.
            return UnityEngine.Random.Range(min, max + 1);
        }

        public bool IsZero()
        {
            return min == 0 && max == 0;
        }

        public bool Contains(int value)
        {
            return value >= min && value <= max;
        }
    }
}
