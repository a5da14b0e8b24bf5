/*
 * Keeps this object's RectTransform sized to a TextMeshPro label's preferred size plus padding,
 * recomputing in LateUpdate only when the label's string differs from the last one seen.
 */
using TMPro;
using UnityEngine;

namespace GFX
{
    public class TextAutoSizer : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] Vector2 paddings = Vector2.one;

        string oldText;
        RectTransform rectTransform, textRectTransform;

        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            if (text) textRectTransform = text.GetComponent<RectTransform>();
        }

        void LateUpdate()
        {
            if (text && oldText != text.text)
            {
                oldText = text.text;
                RefreshUI();
            }
        }

        void RefreshUI()
        {
            // The padding is added to both axes, so with the default (1,1) a 100x20 preferred size
            // gives 101x21.
            rectTransform.sizeDelta = new Vector2(text.preferredWidth, text.preferredHeight) + paddings;
        }
    }
}
