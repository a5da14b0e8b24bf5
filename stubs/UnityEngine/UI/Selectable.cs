// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, Slider, Dropdown, ScrollRect): plain holders of their values whose events call their listeners; a pointer click presses a button or flips a toggle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;
        public Mode mode { get => m_Mode; set => m_Mode = value; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>The image that shows the control: its target graphic, or the graphic on its own object when none is set.</summary>
        public Image image { get => (m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>()) as Image; set => m_TargetGraphic = value; }
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        /// <summary>Interactable, and so are the canvas groups above it.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }
    }

    /// <summary>
    /// Only a pointer click presses it here; Unity's Button also presses on a submit event.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // Unity also requires the group itself to be active and enabled before it applies the
            // group's rules; here any group that is set counts.
            if (m_Group != null && IsActive())
            {
                if (m_IsOn) m_Group.NotifyToggleOn(this, sendCallback);
                else if (!m_Group.allowSwitchOff && !m_Group.AnyTogglesOn()) m_IsOn = true;
            }
            // A switch-off that the group refuses calls no listener here, whereas Unity's Toggle
            // still invokes them with true.
            if (sendCallback && m_IsOn == value) m_OnValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group == null) return;
            m_Group.RegisterToggle(this);
            if (m_IsOn) m_Group.NotifyToggleOn(this);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> toggles = new List<Toggle>();

        internal bool allowSwitchOff => m_AllowSwitchOff;

        internal void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);

        /// <summary>The other toggles of the group go off.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false; else other.SetIsOnWithoutNotify(false);
            }
        }

        internal bool AnyTogglesOn() => toggles.Any(t => t.isOn);
    }

    /// <summary>
    /// Only code changes the value here; Unity's Slider also moves with pointer drags and
    /// navigation keys.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }

        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        private void Set(float input, bool sendCallback)
        {
            var clamped = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) clamped = Mathf.Round(clamped);
            if (m_Value == clamped) return;
            m_Value = clamped;
            if (sendCallback) m_OnValueChanged.Invoke(clamped);
        }
    }

    /// <summary>
    /// Holds only the options and a chosen index. There's no list that opens on a click and no
    /// shown caption, so only code changes the value, and with no options a set clamps to 0, where
    /// Unity ignores it.
    /// </summary>
    public class Dropdown : Selectable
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

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                var clamped = Mathf.Clamp(value, 0, Math.Max(m_Options.Count - 1, 0));
                if (m_Value == clamped) return;
                m_Value = clamped;
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    /// <summary>
    /// Only normalizedPosition moves the content here. Unity's ScrollRect also scrolls on drags and
    /// the wheel, clamps by its movement type and raises onValueChanged.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        /// <summary>Where the content stands in the view on each axis: 0 at its bottom (left) end, 1 at its top (right) end.</summary>
        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        /// <summary>The content's lowest corner and size, in the view's space.</summary>
        private (Vector2 min, Vector2 size) ContentBounds()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var view = ViewRect;
            var min = (Vector2)view.InverseTransformPoint(corners[0]);
            var max = (Vector2)view.InverseTransformPoint(corners[2]);
            return (Vector2.Min(min, max), new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y)));
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null || ViewRect == null) return 0f;
            var (min, size) = ContentBounds();
            var view = ViewRect.rect;
            var hidden = size[axis] - view.size[axis];
            if (hidden <= 0f) return min[axis] > view.min[axis] ? 1f : 0f;
            return (view.min[axis] - min[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (m_Content == null || ViewRect == null) return;
            var (min, size) = ContentBounds();
            var view = ViewRect.rect;
            var hidden = Mathf.Max(size[axis] - view.size[axis], 0f);
            var position = m_Content.anchoredPosition;
            position[axis] += view.min[axis] - value * hidden - min[axis];
            m_Content.anchoredPosition = position;
        }
    }
}
