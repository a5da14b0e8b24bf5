/*
 * Serializable per-language entry that pairs a language code with its TextMeshPro font and its
 * regular and outline materials. L18NSettings reads these entries in Awake.
 */
using System;
using UnityEngine;
using TMPro;

namespace App.View.Support {
    [Serializable]
    public class L18NLanguageSettings {
        [SerializeField] private string language;
        [SerializeField] private TMP_FontAsset font;
        [SerializeField] private Material fontMaterial;
        [SerializeField] private Material fontOutlineMaterial;

        public string Language => language;
        public TMP_FontAsset Font => font;
        public Material FontMaterial => fontMaterial;
        public Material FontOutlineMaterial => fontOutlineMaterial;
    }
}
