/*
 * A ScriptableObject palette for station blocks: a custom flag, a list of colors, a preview color
 * and a display title.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Block Color", menuName = "Story/Station Block Color", order = 22)]
    public class StoryStationBlockColor : ScriptableObject {
        [SerializeField] private bool custom;
        [SerializeField] private List<Color> colors;
        [SerializeField] private string title;
        [SerializeField] private Color previewColor;

        /// <summary>
        /// A blank or whitespace title falls back to the asset name. The value is used as is, with
        /// no localization.
        /// </summary>
        public string Title {
            get {
                if (!string.IsNullOrWhiteSpace(title)) {
                    return title;
                }
                return name;
            }
        }

        public bool Custom => custom;

        public List<Color> Colors => colors;
        
        public Color PreviewColor => previewColor;
    }
}
