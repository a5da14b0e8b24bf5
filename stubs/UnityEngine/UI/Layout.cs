// Stand-in for UnityEngine.UI's auto layout (layout groups, LayoutUtility, LayoutRebuilder): a rebuild sizes and places the children of the layout groups from their preferred sizes, as the engine's layout pass does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public int left { get => m_Left; set => m_Left = value; }
        internal int top => m_Top;
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    public static class LayoutUtility
    {
        /// <summary>
        /// Takes the largest value among the active elements on the object. Unity first keeps only
        /// the elements of the highest layout priority, which the elements here don't have.
        /// </summary>
        private static float Get(RectTransform rect, Func<ILayoutElement, float> value)
        {
            if (rect == null) return 0f;
            var result = 0f;
            foreach (var element in rect.GetComponents<ILayoutElement>())
                if (!(element is Behaviour b) || b.isActiveAndEnabled) result = Mathf.Max(result, value(element));
            return result;
        }

        public static float GetMinSize(RectTransform rect, int axis) => Get(rect, e => axis == 0 ? e.minWidth : e.minHeight);
        public static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(GetMinSize(rect, axis), Get(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight));
        public static float GetFlexibleSize(RectTransform rect, int axis) => Get(rect, e => axis == 0 ? e.flexibleWidth : e.flexibleHeight);
    }

    public static class LayoutRebuilder
    {
        private static readonly HashSet<RectTransform> pending = new HashSet<RectTransform>();
        private static bool hooked;

        /// <summary>Lays out the subtree now: the horizontal pass over it, then the vertical one, parents before children.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Pass(layoutRoot, c => c.SetLayoutHorizontal());
            Pass(layoutRoot, c => c.SetLayoutVertical());
        }

        /// <summary>Rebuilds, at the end of the frame, the topmost layout group above the rect.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            for (var p = rect.parent as RectTransform; p != null && p.GetComponent<ILayoutGroup>() != null; p = p.parent as RectTransform) root = p;
            pending.Add(root);
            if (hooked) return;
            hooked = true;
            EngineLoop.AddFrameHook(() =>
            {
                var roots = pending.ToArray();
                pending.Clear();
                foreach (var r in roots) if (r) ForceRebuildLayoutImmediate(r);
            });
        }

        /// <summary>
        /// Walks each pass parents first and only calls the Set methods. Unity first gathers every
        /// element's sizes from the children upward through CalculateLayoutInputHorizontal and
        /// CalculateLayoutInputVertical, which the elements here lack; they compute their sizes
        /// when read instead.
        /// </summary>
        private static void Pass(Transform node, Action<ILayoutController> step)
        {
            if (!node.gameObject.activeInHierarchy) return;
            var controllers = node.GetComponents<ILayoutController>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToArray();
            foreach (var c in controllers) if (c is ILayoutSelfController) step(c);
            foreach (var c in controllers) if (!(c is ILayoutSelfController)) step(c);
            foreach (Transform child in node) Pass(child, step);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        public TextAnchor childAlignment { get => m_ChildAlignment; set { m_ChildAlignment = value; SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform child in transform)
                    if (child is RectTransform rect && child.gameObject.activeInHierarchy) list.Add(rect);
                return list;
            }
        }

        /// <summary>Min, preferred and flexible size of the group along an axis.</summary>
        protected abstract (float min, float preferred, float flexible) Measure(int axis);
        protected abstract void SetLayout(int axis);

        public float minWidth => Measure(0).min;
        public float preferredWidth => Measure(0).preferred;
        public float flexibleWidth => Measure(0).flexible;
        public float minHeight => Measure(1).min;
        public float preferredHeight => Measure(1).preferred;
        public float flexibleHeight => Measure(1).flexible;
        public void SetLayoutHorizontal() => SetLayout(0);
        public void SetLayoutVertical() => SetLayout(1);

        /// <summary>Where along the axis the children go when they need less room than there is: 0 start, 0.5 middle, 1 end.</summary>
        protected float GetAlignmentOnAxis(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;

        /// <summary>Places a child at a distance from the group's left (axis 0) or top (axis 1) edge, with a size.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) =>
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);

        /// <summary>
        /// Only OnEnable and the setters here mark the layout dirty. Unity's layout group also does
        /// so when it is disabled, when its rect changes size and when its children change, so here
        /// other changes need MarkLayoutForRebuild or ForceRebuildLayoutImmediate.
        /// </summary>
        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }

        protected abstract bool IsVertical { get; }

        private (float min, float preferred, float flexible) ChildSizes(RectTransform child, int axis)
        {
            var control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            var min = control ? LayoutUtility.GetMinSize(child, axis) : child.sizeDelta[axis];
            var preferred = control ? LayoutUtility.GetPreferredSize(child, axis) : child.sizeDelta[axis];
            var flexible = control ? LayoutUtility.GetFlexibleSize(child, axis) : 0f;
            return (min, Mathf.Max(min, preferred), expand ? Mathf.Max(flexible, 1f) : flexible);
        }

        protected override (float min, float preferred, float flexible) Measure(int axis)
        {
            var along = IsVertical ? axis == 1 : axis == 0;
            var pad = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            float min = 0, preferred = 0, flexible = 0;
            var children = rectChildren;
            foreach (var child in children)
            {
                var size = ChildSizes(child, axis);
                if (along)
                {
                    min += size.min;
                    preferred += size.preferred;
                    flexible += size.flexible;
                }
                else
                {
                    min = Mathf.Max(min, size.min);
                    preferred = Mathf.Max(preferred, size.preferred);
                    flexible = Mathf.Max(flexible, size.flexible);
                }
            }
            if (along && children.Count > 1)
            {
                min += m_Spacing * (children.Count - 1);
                preferred += m_Spacing * (children.Count - 1);
            }
            return (min + pad, preferred + pad, flexible);
        }

        protected override void SetLayout(int axis)
        {
            var along = IsVertical ? axis == 1 : axis == 0;
            var control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var start = axis == 0 ? m_Padding.left : m_Padding.top;
            var available = rectTransform.rect.size[axis] - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            var alignment = GetAlignmentOnAxis(axis);
            var children = rectChildren;
            if (m_ReverseArrangement) children.Reverse();
            if (!along)
            {
                foreach (var child in children)
                {
                    var (min, preferred, flexible) = ChildSizes(child, axis);
                    var size = control ? Mathf.Max(min, flexible > 0 ? available : Mathf.Min(preferred, available)) : child.sizeDelta[axis];
                    SetChildAlongAxis(child, axis, start + (available - size) * alignment, size);
                }
                return;
            }
            var total = Measure(axis);
            var used = total.preferred - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            var surplus = available - used;
            var pos = (float)start;
            if (surplus > 0 && total.flexible <= 0) pos += surplus * alignment;
            foreach (var child in children)
            {
                var (min, preferred, flexible) = ChildSizes(child, axis);
                var size = preferred;
                // When the group doesn't control the size, children keep their own size and get no
                // share of the surplus, and force expand still makes the total flexible positive,
                // so no alignment offset is added and they pack at the start. Unity instead gives
                // each child a wider cell, places the child inside it by the alignment and steps
                // by the cell, spreading them out.
                if (control && surplus > 0 && total.flexible > 0) size += surplus * flexible / total.flexible;
                if (control && surplus < 0) size = Mathf.Max(min, preferred + surplus * (preferred - min) / Mathf.Max(total.preferred - total.min, 1f));
                SetChildAlongAxis(child, axis, pos, size);
                pos += size + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool IsVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool IsVertical => true;
    }
}
