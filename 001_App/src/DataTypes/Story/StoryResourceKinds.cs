/*
 * Fixed count of 37 resource kinds, plus a helper that makes an array of that length with every
 * slot null.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using Common.Ext;
using UnityEngine;

namespace App.DataTypes.Story {
    public static class StoryResourceKinds {
        public static readonly int Count = 37;

        public static T[] MakeKindArray<T>() where T : class => new T[Count];
    }
}
