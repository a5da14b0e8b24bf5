/*
 * Picks or lists localized and literal phrases from phrase spawner assets, each holding items
 * gated by optional game contexts. When a spawner-level Context is set, it must be true for the
 * given context source before any item is considered, and each item's own Context filters that
 * item the same way. GetPhrases flattens every passing item's options. The static overload pools
 * those lists across spawners and picks one, and the group-name overload first finds the spawners
 * in the content store.
 */
using Common;
using Common.Types;
using App.DB.Support;
using App.Game.Context;
using Common.DI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace App.DataTypes.Incident
{
    [Serializable]
    public class PhraseSpawnerSpecItem
    {

        [Tooltip("Phrase options")]
        public string[] Options = Array.Empty<string>();

        [Tooltip("Phrase options")]
        public string[] LangSerialOptions = Array.Empty<string>();

        public GameContext Context = null;
    }

    [Serializable]
    public class PhraseSpawnerSpec : ScriptableObject
    {
        public PhraseSpawnerSpecItem[] Phrases = Array.Empty<PhraseSpawnerSpecItem>();
        public GameContext Context = null;

        /// <summary>
        /// Works in two rounds. First, each passing item contributes one randomly chosen non-blank
        /// candidate from its combined options; then one candidate is chosen from those. Because
        /// each item yields at most one candidate, an item with ten options and an item with one
        /// are represented equally in the final pick. Returns null when the spawner context fails
        /// or no candidate survives.
        /// </summary>
        public string GetRandomPhrase(object contextSource = null)
        {
            if (this.Context != null && !this.Context.IsTrue(contextSource))
            {
                return null;
            }

            List<string> phrases = new List<string>();
            foreach (PhraseSpawnerSpecItem llInfo in this.Phrases)
            {
                if (llInfo.Context != null && !llInfo.Context.IsTrue(contextSource))
                {
                    continue;
                }
                if (llInfo.Options == null && llInfo.LangSerialOptions == null)
                {
                    continue;
                }
                if (llInfo.Options != null && llInfo.Options.Length == 0 && llInfo.LangSerialOptions != null && llInfo.LangSerialOptions.Length == 0)
                {
                    continue;
                }

                // Localized serial terms come first and literal options follow, with a null
                // Options treated as empty.
                IEnumerable<string> options = L18N.GetTermSerials(llInfo.LangSerialOptions).Concat(llInfo.Options ?? Array.Empty<string>());
                string phr = GameRandom.Default.OneOfEnumerable(options);
                if (!string.IsNullOrWhiteSpace(phr))
                {
                    phrases.Add(phr);
                }
            }
            if (phrases.Count == 0)
            {
                return null;
            }
            if (phrases.Count == 1)
            {
                return phrases[0];
            }
            else
            {
                return GameRandom.Default.OneOfEnumerable(phrases);
            }
        }

        /// <summary>
        /// Unlike GetRandomPhrase, returns every option of each passing item, literal options
        /// before localized ones, and does not drop blank strings. A failing spawner context gives
        /// an empty list, never null.
        /// </summary>
        public List<string> GetPhrases(object contextSource = null)
        {
            List<string> phrases = new List<string>();
            if (this.Context != null && !this.Context.IsTrue(contextSource))
            {
                return phrases;
            }

            foreach (PhraseSpawnerSpecItem llInfo in this.Phrases)
            {
                if (llInfo.Context != null && !llInfo.Context.IsTrue(contextSource))
                {
                    continue;
                }
                if (llInfo.Options != null)
                {
                    phrases.AddRange(llInfo.Options);
                }
                if (llInfo.LangSerialOptions != null)
                {
                    phrases.AddRange(L18N.GetTermSerials(llInfo.LangSerialOptions));
                }
            }

            return phrases;
        }

        /// <summary>
        /// Pools every phrase from all spawners before choosing, so here each phrase gets one entry
        /// rather than each item. An empty pool returns null, and a single phrase is returned
        /// directly.
        /// </summary>
        public static string GetRandomPhrase(IEnumerable<PhraseSpawnerSpec> spawners, object contextSource = null)
        {
            List<string> phrases = new List<string>();
            foreach (PhraseSpawnerSpec sp in spawners)
            {
                phrases.AddRange(sp.GetPhrases(contextSource));
            }
            if (phrases.Count == 0)
            {
                return null;
            }
            if (phrases.Count == 1)
            {
                return phrases[0];
            }
            else
            {
                return GameRandom.Default.OneOfEnumerable(phrases);
            }
        }

        /// <summary>
        /// Finds the phrase spawners through FindAll with groupName on the content store
        /// dependency, then delegates to the pooled overload.
        /// </summary>
        public static string GetRandomPhrase(string groupName, object contextSource = null)
        {
            IEnumerable<PhraseSpawnerSpec> spawners = Deps.ContentStore.Apply(new DependencyExistsApplyHandle<IEnumerable<PhraseSpawnerSpec>, ContentStore>(it => it.FindAll<PhraseSpawnerSpec>(groupName)));
            return GetRandomPhrase(spawners, contextSource);
        }
    }
}
