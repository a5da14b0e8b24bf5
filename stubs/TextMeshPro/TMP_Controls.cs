// Stand-in for TextMesh Pro's controls (TMP_InputField, TMP_Dropdown): plain holders of their values whose events call their listeners; the shown text follows the value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public Graphic placeholder => m_Placeholder;
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        /// <summary>The typed text, cut to the character limit.</summary>
        public string text
        {
            get => m_Text;
            // Setting the text raises no event in this stub. TextMesh Pro's field raises its
            // onValueChanged event when the text is set this way.
            set
            {
                value ??= "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                m_Text = value;
                Show();
            }
        }

        /// <summary>The text component shows the value, and the placeholder shows while it is empty.</summary>
        private void Show()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        /// <summary>A click selects the field for typing.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A click only makes this the selected object. No caret or typing follows, so nothing
            // in this stub ever raises onEndEdit. TextMesh Pro activates the field for editing on
            // a click and raises onEndEdit when editing ends.
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                var clamped = Mathf.Clamp(value, 0, Math.Max(m_Options.Count - 1, 0));
                if (m_Value == clamped) return;
                m_Value = clamped;
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>Sets the value and the caption without calling the listeners.</summary>
        public void SetValueWithoutNotify(int input)
        {
            m_Value = Mathf.Clamp(input, 0, Math.Max(m_Options.Count - 1, 0));
            RefreshShownValue();
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        /// <summary>The caption shows the chosen option.</summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
