/*
 * Declares two change-notification delegates that both pass the new value before the old one; only
 * the first also passes the StoryResource that changed.
 */
using App.DataTypes.Story;
using App.Game;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace App.BehaviourX
{
    public delegate void OnGameResourcesChange(StoryResource resource, int newValue, int oldValue);
    public delegate void OnGameResourceChange(int newValue, int oldValue);
}
