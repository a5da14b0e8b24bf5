/*
 * Holds a race's phrase messages as a list of single-string entries in an editor-created asset;
 * Count reports 0 when the list is null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataTypes {
    [Serializable]
    public class AlienRaceLanguagePhrase {
        [SerializeField] private string message;

        public string Message => message;
    }

    [CreateAssetMenu(fileName = "Phrases", menuName = "Alien Race/Language Phrases", order = 31)]
    public class AlienRaceLanguagePhrases : ScriptableObject {
        [SerializeField] private List<AlienRaceLanguagePhrase> variants = new List<AlienRaceLanguagePhrase>();

        public int Count => variants?.Count ?? 0;
        public List<AlienRaceLanguagePhrase> Variants => variants;
    }
}
