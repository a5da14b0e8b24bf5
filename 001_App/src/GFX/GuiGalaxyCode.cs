using TMPro;
using UnityEngine;

namespace App.GFX
{
    /// <summary>
    /// Shows a galaxy code (a pass or persona id) on a document or a stat panel; the code is written
    /// to its label, by default the first text found under this object.
    /// </summary>
    public class GuiGalaxyCode : MonoBehaviour
    {
        [SerializeField] private TMP_Text label;

        private string text = "";

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                if (!label) label = GetComponentInChildren<TMP_Text>(true);
                if (label) label.text = text;
            }
        }
    }
}
