// Stand-in for Lean Touch: a selectable that a finger selects and lets go, and components that move by the finger's drag. Nothing here reads the screen; a finger comes from whoever selects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public Vector2 ScreenPosition;
        public Vector2 LastScreenPosition;
        public bool Up;
    }

    [Serializable] public class LeanFingerEvent : UnityEvent<LeanFinger> { }

    public class LeanSelectable : MonoBehaviour
    {
        public bool DeselectOnUp;
        [SerializeField] private LeanFingerEvent onSelect = new LeanFingerEvent();
        [SerializeField] private LeanFingerEvent onSelectUpdate = new LeanFingerEvent();
        [SerializeField] private LeanFingerEvent onSelectUp = new LeanFingerEvent();

        public LeanFingerEvent OnSelect => onSelect;
        public LeanFingerEvent OnSelectUpdate => onSelectUpdate;
        public LeanFingerEvent OnSelectUp => onSelectUp;
        public bool IsSelected { get; private set; }
        public LeanFinger SelectingFinger { get; private set; }

        public void Select(LeanFinger finger)
        {
            IsSelected = true;
            SelectingFinger = finger;
            onSelect.Invoke(finger);
        }

        public void Deselect()
        {
            IsSelected = false;
            SelectingFinger = null;
        }

        /// <summary>While a finger holds it: the update event each frame, then the up event when it lifts.</summary>
        protected virtual void Update()
        {
            var finger = SelectingFinger;
            if (!IsSelected || finger == null) return;
            if (!finger.Up)
            {
                onSelectUpdate.Invoke(finger);
                return;
            }
            onSelectUp.Invoke(finger);
            SelectingFinger = null;
            if (DeselectOnUp) Deselect();
        }
    }

    /// <summary>Which fingers a component follows: the one holding the required selectable, if one is set.</summary>
    [Serializable]
    public class LeanFingerFilter
    {
        public LeanSelectable RequiredSelectable;

        public List<LeanFinger> UpdateAndGetFingers()
        {
            var fingers = new List<LeanFinger>();
            if (RequiredSelectable != null && RequiredSelectable.IsSelected && RequiredSelectable.SelectingFinger != null)
                fingers.Add(RequiredSelectable.SelectingFinger);
            return fingers;
        }
    }

    /// <summary>Moves its object with the drag of its fingers, through the main camera.</summary>
    public class LeanDragTranslate : MonoBehaviour
    {
        public LeanFingerFilter Use = new LeanFingerFilter();

        protected virtual void Update()
        {
            var camera = Camera.main;
            if (camera == null) return;
            foreach (var finger in Use.UpdateAndGetFingers())
            {
                var delta = camera.ScreenToWorldPoint(finger.ScreenPosition) - camera.ScreenToWorldPoint(finger.LastScreenPosition);
                transform.position += new Vector3(delta.x, delta.y, 0f);
            }
        }
    }

    /// <summary>Moves the camera against the drag of its fingers; a negative damping moves it at once.</summary>
    public class LeanDragCamera : MonoBehaviour
    {
        public LeanFingerFilter Use = new LeanFingerFilter();
        public float Damping = -1f;

        protected virtual void LateUpdate()
        {
            var camera = Camera.main;
            if (camera == null) return;
            foreach (var finger in Use.UpdateAndGetFingers())
            {
                var delta = camera.ScreenToWorldPoint(finger.LastScreenPosition) - camera.ScreenToWorldPoint(finger.ScreenPosition);
                var target = transform.position + new Vector3(delta.x, delta.y, 0f);
                transform.position = Damping < 0f ? target : Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-Damping * Time.deltaTime));
            }
        }
    }
}
