/*
 * A layout self-controller drives this RectTransform's width and/or height to its minimum or
 * preferred layout size, rounded up to whole units, with serialized minWidth and minHeight floors.
 * The layout system calls SetLayoutHorizontal and then SetLayoutVertical; the tracker is cleared
 * only in the first, so both axes' driven properties accumulate in one pass. Enabling, changing a
 * fit mode or resizing marks the layout for rebuild, and disabling releases the driven properties.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace Common.UX {
	[AddComponentMenu("Layout/Content Size Pixel Perfect Fitter", 142)]
	[ExecuteAlways]
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizePixelPerfectFitter : UIBehaviour, ILayoutSelfController {
	
		public enum FitMode {
			Unconstrained,
			MinSize,
			PreferredSize
		}

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;

		public FitMode horizontalFit {
			get { return m_HorizontalFit; }
			set {
				if (SetPropertyUtility.SetStruct(ref m_HorizontalFit, value)) {
					SetDirty();
				}
			}
		}

		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode verticalFit {
			get { return m_VerticalFit; }
			set {
				if (SetPropertyUtility.SetStruct(ref m_VerticalFit, value)) {
					SetDirty();
				}
			}
		}

		[NonSerialized]
		private RectTransform m_Rect;
		private RectTransform rectTransform
		{
			get
			{
				if (m_Rect == null)
					m_Rect = GetComponent<RectTransform>();
				return m_Rect;
			}
		}

		private DrivenRectTransformTracker m_Tracker;

		[SerializeField]
		private int minWidth;

		[SerializeField]
		private int minHeight;

		protected ContentSizePixelPerfectFitter() {}

		protected override void OnEnable() {
			base.OnEnable();
			SetDirty();
		}

		/// <summary>
		/// Releases the driven size and requests a rebuild so that the layout around it recomputes
		/// without this fitter's control.
		/// </summary>
		protected override void OnDisable() {
			m_Tracker.Clear();
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			base.OnDisable();
		}

		protected override void OnRectTransformDimensionsChange() {
			SetDirty();
		}

		/// <summary>
		/// Example: preferred width 47.3 is rounded up to 48; with minWidth 60 the width becomes
		/// 60. Unconstrained axes are tracked but not driven.
		/// </summary>
		private void HandleSelfFittingAlongAxis(int axis) {
			FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
			if (fitting == FitMode.Unconstrained) {
				// Keep a reference to the tracked transform, but don't control its properties:
				m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
				return;
			}

			m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

			// Set size to min or preferred size
			float size = 0;

			// m_Rect is used directly here; the rectTransform getter evaluated in the
			// m_Tracker.Add call above has already filled it.
			if(fitting==FitMode.MinSize)
				size = Mathf.Ceil(LayoutUtility.GetMinSize(m_Rect, axis));
			else
				size = Mathf.Ceil(LayoutUtility.GetPreferredSize(m_Rect, axis));

			if (axis == 0 && size < minWidth) {
				size = minWidth;
			}

			if (axis != 0 && size < minHeight) {
				size = minHeight;
			}
			
			rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis) axis, size);
		}

		/// <summary>
		/// Clearing happens only here because the horizontal pass runs first; clearing in the
		/// vertical pass would drop the width drive.
		/// </summary>
		public virtual void SetLayoutHorizontal() {
			m_Tracker.Clear();
			HandleSelfFittingAlongAxis(0);
		}

		public virtual void SetLayoutVertical() {
			HandleSelfFittingAlongAxis(1);
		}
	
		/// <summary>
		/// Inactive fitters do not request rebuilds; OnEnable calls this again so the pending size
		/// is applied.
		/// </summary>
		protected void SetDirty() {
			if(!IsActive())
				return;
			
			LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		}
	}
}
