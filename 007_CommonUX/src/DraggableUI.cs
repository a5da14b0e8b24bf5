/*
 * Lets a UI element be dragged by moving its RectTransform by the pointer's screen delta on each
 * drag event, and re-raises begin, drag and end as serialized UnityEvents. When limitedWithScreen
 * is set, a step that would leave the element outside the screen is undone.
 */
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Common.UX {
	[RequireComponent(typeof(RectTransform))]
	public class DraggableUI: MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

		[SerializeField]
		private UnityEvent<PointerEventData> onBeginDrag = new UnityEvent<PointerEventData>();

		[SerializeField]
		private UnityEvent<PointerEventData> onDrag = new UnityEvent<PointerEventData>();

		[SerializeField]
		private UnityEvent<PointerEventData> onEndDrag = new UnityEvent<PointerEventData>();

		[SerializeField]
		private bool limitedWithScreen;

		private bool _dragging;
		private RectTransform _rectTransform;

		private Vector2 _lastPosition;

		public bool IsDragging => _dragging;

		public bool LimitedWithScreen {
			get => limitedWithScreen;
			set => limitedWithScreen = value;
		}
		
		private void Awake() {
			_rectTransform = GetComponent<RectTransform>();
		}

		private void OnEnable() { }

		private void OnDisable() { }

#region PointerEventData
		public void OnBeginDrag(PointerEventData eventData) {
			if (!enabled) {
				return;
			}
			
			_lastPosition = eventData.position;
			_dragging = true;

			this.onBeginDrag?.Invoke(eventData);
		}

		/// <summary>
		/// Example: last position (100,200) and current (110,195) move the transform by (10,-5,0).
		/// The screen-pixel delta is added straight to the transform position.
		/// </summary>
		public void OnDrag(PointerEventData eventData) {
			if (!enabled) {
				return;
			}
			
			var currentPositon = eventData.position;
			
			var delta = currentPositon - _lastPosition;

			var tempPos = _rectTransform.position;
			var newPos = tempPos + new Vector3(delta.x, delta.y, 0f);

			_rectTransform.position = newPos;

			// A rejected step is undone whole, but _lastPosition still advances below, so that
			// movement is not tried again on later events.
			if (limitedWithScreen) {
				if (!_rectTransform.IsRectTransformInsideScreen()) {
					_rectTransform.position = tempPos;
				}
			}
			
			_lastPosition = currentPositon;
			this.onDrag?.Invoke(eventData);
		}

		/// <summary>
		/// Unlike the other handlers this does not check enabled, so _dragging is cleared even when
		/// the component was disabled mid-drag.
		/// </summary>
		public void OnEndDrag(PointerEventData eventData) {
			_dragging = false;
			
			this.onEndDrag?.Invoke(eventData);
		}
#endregion
	}
}
