using System.Collections.Generic;
using System.Linq;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// Named changes of one value, e.g. the reasons behind a patience change; names are
    /// localisation keys.
    /// </summary>
    [System.Serializable]
    public class GameValueChangeLog : IToRichText
    {
        [System.Serializable]
        public class Entry
        {
            public int Value;
            public string Name;
        }

        [SerializeField] List<Entry> entries = new List<Entry>();

        public IReadOnlyList<Entry> Entries => entries;

        public int Sum => entries.Sum(it => it.Value);

        public void Add(int value, string name)
        {
            entries.Add(new Entry { Value = value, Name = name });
        }

        /// <summary>
        /// One entry per name holding its summed value, in order of first appearance.
        /// </summary>
        public GameValueChangeLog GroupByName()
        {
            var result = new GameValueChangeLog();
            foreach (var group in entries.GroupBy(it => it.Name ?? ""))
            {
                result.Add(group.Sum(it => it.Value), group.Key);
            }

            return result;
        }

        /// <summary>
        /// One line per entry: the signed value, green for a gain and red for a loss, then its
        /// localised name.
        /// </summary>
        public string ToRichText()
        {
            return string.Join("\n", entries.Select(it =>
            {
                var value = RichTexts.Colored(RichTexts.Bolded(it.Value > 0 ? $"+{it.Value}" : $"{it.Value}"),
                    it.Value >= 0 ? Color.green : Color.red);
                return string.IsNullOrEmpty(it.Name) ? value : value + " " + L18N.T(it.Name);
            }));
        }
    }
}
