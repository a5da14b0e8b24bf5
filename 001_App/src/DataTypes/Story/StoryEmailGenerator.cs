/*
 * Builds a GameEmail by picking one random entry each from the sender, subject and content arrays
 * and then replacing {{name}} placeholders from an optional dictionary. The importance flag is
 * copied as is. Day defaults to -1 and is stored and exposed but not used in generation.
 */
using App.Game;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.DataTypes.Story
{
    [CreateAssetMenu(fileName = "Email", menuName = "Story/Email Generator", order = 100)]
    public class StoryEmailGenerator : ScriptableObject
    {
        [SerializeField] string[] from;
        [SerializeField] string[] subject;
        [TextArea]
        [SerializeField] string[] content;
        [SerializeField] int day = -1;
        [SerializeField] bool important;

        public string[] From { get => from; set => from = value; }
        public string[] Subject { get => subject; set => subject = value; }
        public string[] Content { get => content; set => content = value; }
        public int Day { get => day; set => day = value; }
        public bool Important { get => important; set => important = value; }

        /// <summary>
        /// Each array gets its own index from GameRandom.Default.Range(0, Length), so the three
        /// picks are independent and the arrays need not line up by position.
        /// </summary>
        public GameEmail Generate(IDictionary<string, string> variables = null)
        {
            return new GameEmail()
            {
                Important = important,
                From = InjectVariables(from[GameRandom.Default.Range(0, from.Length)], variables),
                Subject = InjectVariables(subject[GameRandom.Default.Range(0, subject.Length)], variables),
                Content = InjectVariables(content[GameRandom.Default.Range(0, content.Length)], variables)
            };
        }

        /// <summary>
        /// Replaces every "{{key}}" with its value, in dictionary order; {"name": "Rex"} turns "Hi
        /// {{name}}" into "Hi Rex". A null dictionary leaves the text unchanged, and placeholders
        /// with no matching key stay literal.
        /// </summary>
        private static string InjectVariables(string text, IDictionary<string, string> variables)
        {
            if (variables != null)
            {
                foreach (var kv in variables)
                {
                    text = text.Replace("{{" + kv.Key + "}}", kv.Value);
                }
            }

            return text;
        }
    }
}
