/*
 * While the pointer is over this object and colorSwap is on, the first TMP_Text in its children
 * takes color, and the earlier colour comes back on exit. OnDisable runs the exit step when the
 * object is disabled mid-hover, so the hover colour does not stay.
 */
using Common.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Common.UX
{
    public class TextHoverEffect : MonoBehaviour,
                                   IPointerEnterHandler, IPointerExitHandler
    {
        private TMP_Text uiText;
        [SerializeField]
        private bool colorSwap;
        [SerializeField]
        private Color color;
        private Color savedColor;
        private bool hovered;

        public Color Color
        {
            get => color;
            set => color = value;
        }
        
        public bool ColorSwap
        {
            get => colorSwap;
            set => colorSwap = value;
        }

        void Awake()
        {
            uiText = GetComponentInChildren<TMP_Text>();
            if(uiText)
                savedColor = uiText.color;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(uiText && colorSwap)
            {
                // The colour is saved again on each enter, so changes made to the text between
                // hovers are kept.
                savedColor = uiText.color;
                uiText.color = color;
                hovered = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // hovered is cleared even when colorSwap is off, so OnDisable does not repeat the
            // exit.
            hovered = false;
            if(uiText && colorSwap)
            {
                uiText.color = savedColor;
            }
        }

        private void OnDisable()
        {
            if(hovered)
                OnPointerExit(null);
        }
    }
}
