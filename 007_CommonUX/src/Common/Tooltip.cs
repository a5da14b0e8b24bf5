/*
 * A UI element or 2D collider carries tooltip content here: text, an icon, alignment, wrapping and
 * sort order. It adds itself to the TooltipSystem reached through its Inject field when that
 * system exists. Start records whether that worked, and LateUpdate retries every frame until it
 * does. OnEnable registers and OnDisable or OnDestroy unregister, without touching the recorded
 * flag. Contains hit-tests a screen cursor against whichever shape was cached in Awake, and
 * GetWorldRect reports the matching world rectangle.
 */
using System;
using Common.DI;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;

namespace Common {
	[RequireComponent(typeof(RectTransform))]
	public class Tooltip : MonoBehaviour {

		[SerializeField]
		private int sortingOrder;
		
		[SerializeField]
		[TextArea]
		private string text;

		[SerializeField]
		private Sprite icon;
		
		[Space]
		[SerializeField]
		private SpriteAlignment alignment = SpriteAlignment.TopCenter;

		[SerializeField]
		private bool alignmentByCursor;

		[Space]
		[SerializeField]
		private bool wordWrapped;

		[SerializeField]
		private int wordWrapLimit = 75;

		/// <summary>
		/// Set only by Start and LateUpdate; OnDisable and OnDestroy leave it true, so LateUpdate
		/// does not retry after a later re-enable.
		/// </summary>
		private bool registered;
		
		private Canvas parentCanvas;
		private RectTransform rectTransform;
		private BoxCollider2D boxCollider2D;
		private CapsuleCollider2D capsuleCollider2D;
		private Canvas canvas;
		private Inject<TooltipSystem> tooltipSystem;

		public bool Showing { get; set; }
		
		public string Text { 
			get => text; 
			set => text = value; 
		}
		
		public bool WordWrapped => wordWrapped;
		public int WordWrapLimit => wordWrapLimit;
		
		/// <summary>
		/// A null getter clears both Text and OnBeforeShow. Otherwise Text gets a value now, and
		/// OnBeforeShow is replaced so that the getter runs again each time the tooltip is about to
		/// show.
		/// </summary>
		public Func<string> TextGetter { 
			set { 
				if (value == null) {
					Text = null;
					OnBeforeShow = null;
					return;
				}

				// Bugfix: when enabling the tooltip every frame if showing;
				if (Showing) {
					var currentText = value.Invoke();
					// An empty or null result becomes a single space instead of an empty Text.
					Text = string.IsNullOrEmpty(currentText) ? " " : currentText;
				} else {
					Text = "?";
				}

				OnBeforeShow = tooltip => tooltip.Text = value();
			} 
		}

		public Sprite Icon {
			get => icon;
			set => icon = value;
		}
		
		public SpriteAlignment Alignment {
			get => alignment;
			set => alignment = value;
		}

		public bool AlignmentByCursor {
			get => alignmentByCursor;
			set => alignmentByCursor = value;
		}

		public int SortingOrder {
			get => sortingOrder;
			set => sortingOrder = value;
		}

		/// <summary>
		/// Cached after the first non-null lookup, so later changes to the system's CurrentCanvas
		/// are not picked up. The system's canvas is preferred; the nearest parent Canvas is used
		/// when the system or its canvas is unavailable.
		/// </summary>
		public Canvas Canvas {
			get {
				if (canvas == null) {
					if (!tooltipSystem || !tooltipSystem.Get.CurrentCanvas) {
						return canvas = GetComponentInParent<Canvas>();
					}

					return canvas = tooltipSystem.Get.CurrentCanvas.GetComponent<Canvas>();
				}

				return canvas;
			}
		}

		public Canvas ParentCanvas {
			get {
				if (!parentCanvas) {
					return parentCanvas = GetComponentInParent<Canvas>();
				}

				return parentCanvas;
			}
		}

		public Action<Tooltip> OnBeforeShow { get; set; }

		/// <summary>
		/// The capsule collider is only looked up when there is no box collider, so at most one
		/// collider is cached. The condition below therefore holds in every case, and the
		/// RectTransform is cached as well.
		/// </summary>
		private void Awake() {
			this.boxCollider2D = this.GetComponent<BoxCollider2D>();

			if (this.boxCollider2D == null) {
				this.capsuleCollider2D = this.GetComponent<CapsuleCollider2D>();
			}
			
			if (this.boxCollider2D == null || this.capsuleCollider2D == null) {
				this.rectTransform = this.GetComponent<RectTransform>();
			}
		}

		/// <summary>
		/// The RectTransform is checked first, so a collider's rectangle is returned only when no
		/// RectTransform was cached; with no shape at all the result is Rect.zero.
		/// </summary>
		public Rect GetWorldRect() {
			if (this.rectTransform != null) {
				return this.rectTransform.GetWorldRect();
			}

			if (this.boxCollider2D != null) {
				return this.boxCollider2D.GetWorldRect();
			}

			if (this.capsuleCollider2D != null) {
				return this.capsuleCollider2D.GetWorldRect();
			}
			
			return Rect.zero;
		}

		private void Start() {
			this.registered = this.Register();
		}

		private bool Register() {
			if (this.tooltipSystem.Exists) {
				this.tooltipSystem.Get.AddTooltip(this);
				return true;
			}

			return false;
		}

		private void Unregister() {
			if (this.tooltipSystem.Exists) {
				this.tooltipSystem.Get.RemoveTooltip(this);
			}
		}

		private void OnEnable() {
			Register();
		}

		private void OnDisable() {
			Unregister();
		}

		private void OnDestroy() {
			Unregister();
		}

		private void LateUpdate() {
			if (!this.registered) {
				this.registered = this.Register();
			}
		}

		/// <summary>
		/// Clamps each coordinate into the box bounds: point (5,1) with min (0,0) and max (2,2)
		/// gives (2,1).
		/// </summary>
		private static Vector2 ClosestPointOnAABB(Vector2 point, BoxCollider2D box) {
			var bounds = box.bounds;
			var min = bounds.min;
			var max = bounds.max;

			var closestPoint = (Vector2) point;
			closestPoint.x = Mathf.Clamp(closestPoint.x, min.x, max.x);
			closestPoint.y = Mathf.Clamp(closestPoint.y, min.y, max.y);

			return closestPoint;
		}

		/// <summary>
		/// Treats the capsule as horizontal and centred on the transform position, with radius half
		/// its height and a straight middle part of width size.x minus 2r. For size (4,2), r is 1
		/// and the middle is 2 wide. A point 1.5 right of centre misses the middle box but lies 0.5
		/// from the right circle, so it is inside.
		/// </summary>
		public bool IsPointInsideCapsule(Vector2 point, CapsuleCollider2D capsule) {
			var size = capsule.size;
			var radius = size.y / 2;
			var width = size.x - radius * 2;
			var center = this.rectTransform.position;
			
			if (Mathf.Abs(point.x - center.x) <= width * 0.5f && Mathf.Abs(point.y - center.y) <= radius) {
				return true;
			}
			
			// The "top" and "bot" circle centres sit to the right and left of the centre, at the
			// ends of the straight part.
			var topCircle = new Vector2(center.x + width * 0.5f, center.y);
			var botCircle = new Vector2(center.x - width * 0.5f, center.y);

			var checkCircleTop = (point - topCircle).sqrMagnitude <= radius * radius;
			var checkCircleBot = (point - botCircle).sqrMagnitude <= radius * radius;
			
			return checkCircleTop || checkCircleBot;
		}
		
		public bool Contains(Vector2 cursorPos, Camera mainCamera, Vector3? worldPoint = null) {
			// Cheap cull first: objects whose position projects outside the viewport plus a 20%
			// margin on each side never match.
			var point = mainCamera.WorldToViewportPoint(this.rectTransform.position);

			if (point.x < -0.2f || point.x > 1.2f || point.y < -0.2f || point.y > 1.2f) {
				return false;
			}
			
			if (this.boxCollider2D) {
				// A caller-supplied world point is reused for boxes, but the capsule branch below
				// always recomputes it from the cursor.
				worldPoint ??= mainCamera.ScreenToWorldPoint(cursorPos);
				
				return this.boxCollider2D.OverlapPoint(worldPoint.Value);
			}
			
			if (this.capsuleCollider2D) {
				worldPoint = mainCamera.ScreenToWorldPoint(cursorPos);
				return this.capsuleCollider2D.OverlapPoint(worldPoint.Value);
			}

			if (this.rectTransform) {
				// Canvas.worldCamera serves as the camera for the screen-space rectangle test in
				// both paths below.
				var camera = Canvas.worldCamera;
				
//				It propably could be done better. However, the current mathematics work and it's known how they work. Simple solution working good.				
				if (this.ParentCanvas != null) {
					if (this.ParentCanvas.renderMode == RenderMode.WorldSpace) {
						// For world-space canvases the cursor goes from main-camera screen space
						// to world space, then into the canvas camera's screen space, so the
						// rectangle test uses the canvas camera's view.
						worldPoint ??= mainCamera.ScreenToWorldPoint(cursorPos);
					
						cursorPos = camera.WorldToScreenPoint(worldPoint.Value);

						return RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, cursorPos, camera);
					}
				}
				
				return RectTransformUtility.RectangleContainsScreenPoint(this.rectTransform, cursorPos, camera);
			}

			return false;
		}
	}
}
