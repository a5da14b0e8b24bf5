/*
 * Base asset for a pluggable icon lookup; IconPacks picks an instance by comparing its serialized
 * group string, ignoring case.
 */
using Common.Unity.Ext;
using UnityEngine;

namespace Common.GFX
{
    public abstract class AbstractIconPackSearcher : ScriptableObject
    {
        public string Group => group;

        public abstract Sprite Get(string nm);


        [SerializeField] private string group = "common";
    }
}
