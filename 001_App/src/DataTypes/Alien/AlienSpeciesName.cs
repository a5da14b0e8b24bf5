/*
 * Name pool for one sex code. First and Last hold comma-separated names, and the option properties
 * split them, trim each entry and drop blank ones, returning an empty array when the text is null.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesName
    {
        [SerializeField] char sex = 'X';
        [SerializeField] [TextArea] string first;
        [SerializeField] [TextArea] string last;

        public char Sex
        {
            get => sex;
            set => sex = value;
        }

        public string First
        {
            get => first;
            set => first = value;
        }

        public string Last
        {
            get => last;
            set => last = value;
        }

        /// <summary>
        /// Recomputed on each read: "Alpha, ,Beta " gives ["Alpha", "Beta"].
        /// </summary>
        public string[] FirstOptions => first?.Split(',').Select(s => s.Trim())
            .Where(s => !string.IsNullOrWhiteSpace(s)).ToArray() ?? Array.Empty<string>();

        public string[] LastOptions => last?.Split(',').Select(s => s.Trim())
            .Where(s => !string.IsNullOrWhiteSpace(s)).ToArray() ?? Array.Empty<string>();
    }
}
