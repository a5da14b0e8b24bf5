/*
 * String helpers for display. WordWrapped joins WordWrap's lines with "\n". GetReadTime estimates
 * seconds to read from word lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Common.Types
{
    /// <summary>
    /// String extension
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Wrap input string on multiple rows
        /// </summary>
        public static string WordWrapped(this string input, int maxCharacters)
        {
            return string.Join("\n", WordWrap(input, maxCharacters));
        }

        /// <summary>
        /// Calculate read time for string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UsedImplicitly]
        public static float GetReadTime(this string input)
        {
            var readWordDuration = 0.4f;
            return Mathf.Max(input.Split(' ').Select(s => s.Length == 1 ? 0 : s.Length < 3 ? readWordDuration * 0.75f : s.Length > 10 ? readWordDuration * 1.25f : readWordDuration).Sum(), readWordDuration);
        }
        
        /// <summary>
        /// Wrap input string on multiple rows
        /// </summary>
        public static List<string> WordWrap(this string input, int maxCharacters)
        {
            List<string> lines = new List<string>();
            // Text without spaces is cut into fixed chunks. For example, "abcdefg" with limit 3
            // gives "abc", "def" and "g".
            if (!input.Contains(" "))
            {
                for (int i = 0; i < input.Length; i += maxCharacters)
                {
                    lines.Add(input.Substring(i, Mathf.Min(maxCharacters, input.Length - i)));
                }
            }
            else
            {
                string[] words = input.Split(' ');

                string newLine = "";

                foreach (string word in words)
                {
                    // Tokens that look like rich-text tags never start a new line themselves.
                    // Their characters still count in later length checks.
                    if (word.StartsWith("<") || word.EndsWith(">"))
                    {
                        newLine += word + " ";
                    }
                    else
                    {
                        // The length includes the trailing space already in newLine. For example,
                        // "aa bb cc" with limit 5 gives "aa bb" and then "cc". A single word
                        // longer than the limit is never split.
                        if ((newLine + word).Length > maxCharacters)
                        {
                            lines.Add(newLine.Trim());
                            newLine = "";
                        }

                        newLine += word + " ";
                    }
                }

                if (newLine.Length > 0)
                {
                    lines.Add(newLine.Trim());
                }
            }

            return lines;
        }
    }
}
