/*
 * Configures the global L18N service from the scene. It sets default fonts and materials,
 * registers each listed language with its own font overrides and term table, and then lets L18N
 * choose the active language. It also finds a language's entry by its code.
 */
using System.Linq;
using System.Collections.Generic;
using App.DataTypes.Content;
using Common.Types;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

namespace App.View.Support {
    [AddComponentMenu(".L18N/L18N Settings")]
    public class L18NSettings : MonoBehaviour {
        [SerializeField] private TMP_FontAsset defaultFont;
        [SerializeField] private Material defaultFontMaterial;
        [SerializeField] private Material defaultFontOutlineMaterial;
        [SerializeField] private List<L18NLanguageSettings> languages;

        public TMP_FontAsset DefaultFont => defaultFont;
        public Material DefaultFontMaterial => defaultFontMaterial;
        public Material DefaultFontOutlineMaterial => defaultFontOutlineMaterial;
        public List<L18NLanguageSettings> Languages => languages;
        
        /// <summary>
        /// Registers the listed languages with their fonts and their terms (the table
        /// StreamingAssets/L18N/{code}.csv), then picks the saved language, or the system's.
        /// </summary>
        private void Awake() {
            L18N.DefaultFont = defaultFont;
            L18N.DefaultFontMaterial = defaultFontMaterial;
            L18N.DefaultFontOutlineMaterial = defaultFontOutlineMaterial;
            // Languages are added in list order, and each term table is loaded as soon as its
            // language is registered.
            foreach (var settings in languages) {
                var language = L18N.AddLanguage(settings.Language);
                language.CustomFont = settings.Font;
                language.CustomFontMaterial = settings.FontMaterial;
                language.CustomFontOutlineMaterial = settings.FontOutlineMaterial;
                language.LoadFromCsv(StreamingAssetsLoader.LoadString($"L18N/{settings.Language}.csv"));
            }
            // Runs after the loop, so every listed language is registered and loaded before one is
            // chosen.
            L18N.DetectLanguage();
        }

        public L18NLanguageSettings GetLanguageSettings(string lang) {
            // Codes match case-insensitively, so "EN" finds an entry named "en". The result is
            // null when nothing matches.
            return languages.FirstOrDefault(it => string.Equals(lang, it.Language, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
