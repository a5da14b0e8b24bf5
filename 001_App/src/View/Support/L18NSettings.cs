using System.Linq;
using System.Collections.Generic;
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
        
        public L18NLanguageSettings GetLanguageSettings(string lang) {
            // Language match ignores case. Returns null if no entry matches, or if the list is
            // empty.
            return languages.FirstOrDefault(it => string.Equals(lang, it.Language, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
