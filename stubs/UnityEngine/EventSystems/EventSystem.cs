// Stand-in for UnityEngine.EventSystems' EventSystem, UIBehaviour and input modules: the module of the current EventSystem turns pointer presses and moves into handler calls on the UI element under the pointer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Turns mouse input into UI handler calls. The current EventSystem's Update runs the first
    /// enabled input module, which raycasts the pointer against active graphics, sends enter and
    /// exit events along the hierarchy, and tracks press, click and drag in PointerEventData kept
    /// per pointer.
    /// </summary>
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    /// <summary>A finger on the screen, as the input module's touch path reads it.</summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }
        internal BaseInputModule currentInputModule { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
            base.OnDisable();
        }

        /// <summary>
        /// Only stores the object and sends no deselect or select events, unlike Unity.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>True while the mouse pointer is over a UI element.</summary>
        public bool IsPointerOverGameObject() => currentInputModule != null && currentInputModule.IsPointerOverGameObject(-1);

        /// <summary>The enabled raycast-target graphic whose rectangle holds the position and that is drawn last.</summary>
        internal GameObject Raycast(Vector2 position)
        {
            // The hit is chosen by sibling order alone, ignoring canvases, sorting orders and
            // cameras, unlike Unity's graphic raycaster.
            var hits = Graphic.Active.Where(g => g.raycastTarget && g.isActiveAndEnabled && g.Contains(position))
                .Select(g => (graphic: g, order: DrawOrder(g.transform))).ToList();
            hits.Sort((a, b) => Compare(b.order, a.order));
            return hits.Count > 0 ? hits[0].graphic.gameObject : null;
        }

        private static List<int> DrawOrder(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        private static int Compare(List<int> a, List<int> b)
        {
            for (var i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        protected virtual void Update()
        {
            if (current != this) return;
            currentInputModule = GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);
            currentInputModule?.Process();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
        public abstract bool IsPointerOverGameObject(int pointerId);

        /// <summary>Sends exit to the objects the pointer left and enter to those it came into, from the common parent down.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            var old = currentPointerData.pointerEnter;
            if (old == newEnterTarget) return;
            var common = FindCommonRoot(old, newEnterTarget);
            for (var t = old != null ? old.transform : null; t != null && (common == null || t != common.transform); t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Remove(t.gameObject);
            }
            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget != null ? newEnterTarget.transform : null; t != null && (common == null || t != common.transform); t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }

        protected static GameObject FindCommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (var t = a.transform; t != null; t = t.parent)
                if (b.transform.IsChildOf(t)) return t.gameObject;
            return null;
        }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        private const int MouseId = -1;
        private const float DragThreshold = 10f;
        private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

        public override bool IsPointerOverGameObject(int pointerId) =>
            pointers.TryGetValue(pointerId, out var data) && data.pointerEnter != null;

        private PointerEventData GetPointerData(int id, out bool created)
        {
            created = !pointers.TryGetValue(id, out var data);
            if (created) pointers[id] = data = new PointerEventData(eventSystem) { pointerId = id };
            return data;
        }

        private void Raycast(PointerEventData data) => data.pointerCurrentRaycast = new RaycastResult { gameObject = eventSystem.Raycast(data.position) };

        /// <summary>Reads the mouse: moves, presses and releases of the left button.</summary>
        public override void Process()
        {
            // Reads only the mouse's left button: touches, other buttons, scroll, navigation,
            // submit and cancel are not processed, although Unity's module also handles them.
            var data = GetPointerData(MouseId, out var created);
            var position = (Vector2)Input.mousePosition;
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            data.button = PointerEventData.InputButton.Left;
            Raycast(data);
            ProcessMove(data);
            ProcessTouchPress(data, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
        }

        protected PointerEventData GetTouchPointerEventData(Touch input, out bool pressed, out bool released)
        {
            var data = GetPointerData(input.fingerId, out var created);
            pressed = created || input.phase == TouchPhase.Began;
            released = input.phase == TouchPhase.Canceled || input.phase == TouchPhase.Ended;
            data.delta = created ? Vector2.zero : input.position - data.position;
            data.position = input.position;
            data.button = PointerEventData.InputButton.Left;
            Raycast(data);
            return data;
        }

        protected void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
            if (pointerEvent.delta.sqrMagnitude > 0f)
                foreach (var hovered in pointerEvent.hovered.ToArray()) ExecuteEvents.Execute(hovered, pointerEvent, ExecuteEvents.pointerMoveHandler);
        }

        /// <summary>Press, drag and release of one pointer, with the click sent when it is released over what it pressed.</summary>
        protected void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            var target = pointerEvent.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.pressPosition = pointerEvent.position;
                // No initializePotentialDrag is sent and the selection is left unchanged, unlike
                // Unity's press handling.
                pointerEvent.pointerPress = ExecuteEvents.ExecuteHierarchy(target, pointerEvent, ExecuteEvents.pointerDownHandler)
                                            ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            }
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (pointerEvent.pointerPress != null && pointerEvent.pointerPress == clickHandler && pointerEvent.eligibleForClick)
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                // No drop event goes to the object under the pointer, unlike Unity, which sends it
                // on release after a drag.
                if (pointerEvent.dragging && pointerEvent.pointerDrag != null)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.pointerDrag = null;
                pointerEvent.dragging = false;
            }
            else if (!pressed && pointerEvent.pointerDrag != null) ProcessDrag(pointerEvent);
        }

        private static void ProcessDrag(PointerEventData pointerEvent)
        {
            if (!pointerEvent.dragging && ((pointerEvent.position - pointerEvent.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold))
            {
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                pointerEvent.dragging = true;
                pointerEvent.eligibleForClick = false;
            }
            if (pointerEvent.dragging && pointerEvent.delta.sqrMagnitude > 0f)
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }
    }
}
