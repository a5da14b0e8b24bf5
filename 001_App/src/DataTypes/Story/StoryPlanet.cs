/*
 * Unity asset naming a planet. Title passes the stored text through L18N.T, while ToString returns
 * the raw stored title.
 */
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Planet", menuName = "Story/Planet", order = 1)]
    public class StoryPlanet : ScriptableObject {
        [SerializeField] private string title;
        [SerializeField][TextArea] private string description;

        public string Title => L18N.T(title);

        public override string ToString() {
            return title;
        }
    }
}
