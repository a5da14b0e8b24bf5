/*
 * Serializable record, edited in the Unity inspector, for one in-game computer program: its
 * identity, taskbar and UI transforms, story link and status flags.
 */
using App.DataTypes.Story;
using System;
using TMPro;
using UnityEngine;

namespace App.Systems
{
    [Serializable]
    public class GameInComputerProgram
    {
        public string Code;
        public string Title;
        public Sprite TaskbarIcon;
        [Space]
        public RectTransform Icon;
        public RectTransform Content;
        public RectTransform InsideContent;

        public StoryElement StoryElement;

        [Space]
        public bool Visibled;
        public bool UnderConstruction;
    }
}
