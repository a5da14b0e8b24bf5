/*
 * Fits a dialog bubble's border to its text and, when animated, widens the border while typing the
 * text in, then raises OnShown. Setting Text drives the whole sequence, and Side only flips the
 * layout alignment. Awake must run before any sizing, since UpdateSizes resizes the cached root
 * RectTransform.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Systems.Components
{
    public class PersonaDialogMessage : MonoBehaviour
    {
        public Action OnShown;
        
        [SerializeField] private string text;
        [SerializeField] private RectTransform uiBorder;
        [SerializeField] private TextMeshProUGUI uiText;
        [SerializeField] private Vector2 padding;
        [SerializeField] private DialogMessageSide side;
        [SerializeField] private bool animated = true;
        [SerializeField] private bool outline;
        [SerializeField] private float outlineWidth = 0.125f;
        
        private string _oldText;
        
        public string Text
        {
            get => text;
            set
            {
                text = value;
                uiText.text = text;
                if (animated)
                {
                    Animate();
                }
            }
        }

        public DialogMessageSide Side
        {
            get => side;
            set
            {
                side = value;
                // Zero, the enum's default member, aligns left, and any other side aligns right.
                GetComponent<LayoutGroup>().childAlignment = value == 0 ? TextAnchor.UpperLeft : TextAnchor.UpperRight;
            }
        }

        private RectTransform rectTransform;
        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void Animate()
        {
            // Sizing has to happen while the label still holds the full text, because its
            // preferred size is read before the label is cleared for typing.
            var full = uiText.text;
            UpdateSizes();
            var size = uiBorder.sizeDelta;
            // The border collapses to zero width and tweens back to the measured size over half a
            // second.
            uiBorder.sizeDelta = new Vector2(0, size.y);
            uiBorder.DOSizeDelta(size, 0.5f);

            uiText.text = "";
            if (outline)
            {
                uiText.outlineWidth = this.outlineWidth;
                uiText.outlineColor = Color.black;
            }
            else
            {
                uiText.outlineWidth = 0;   
            }
            // Typing lasts 0.015 s per character, so 200 characters take 3 s, starting after a 0.3
            // s delay.
            uiText
                .DOText(full, full.Length * 0.015f)
                .SetDelay(0.3f)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    OnShown?.Invoke();
                });
        }

        // Changes our sizes to fit our required text
        private void UpdateSizes()
        {
            // The label and root heights follow the padded border height, and their widths stay
            // unchanged.
            if (uiBorder)
            {
                uiBorder.sizeDelta = new Vector2(uiText.preferredWidth + padding.x, uiText.preferredHeight + padding.y);
                var textRect = uiText.GetComponent<RectTransform>();
                textRect.sizeDelta = new Vector2(textRect.sizeDelta.x, uiBorder.sizeDelta.y);
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, uiBorder.sizeDelta.y);
            }
        }
    }
}
