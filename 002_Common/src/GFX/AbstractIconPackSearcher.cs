/*
 * Abstract asset that returns a sprite by name within the group it reports.
 */
using System;

using UnityEngine;

namespace Common.GFX
{
    public abstract class AbstractIconPackSearcher : ScriptableObject
    {
        public abstract String Group { get; }

        public abstract Sprite Get(string nm);
    }
}
