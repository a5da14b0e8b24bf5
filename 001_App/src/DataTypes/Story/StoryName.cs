using UnityEngine;

namespace App.DataTypes.Story
{
    /// <summary>
    /// A name from the story's name lists, such as the spaceship names: the asset name is the
    /// name itself.
    /// </summary>
    [CreateAssetMenu(fileName = "Name", menuName = "Story/Name", order = 41)]
    public class StoryName : ScriptableObject
    {
    }
}
