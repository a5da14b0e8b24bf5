/*
 * Moves a 2D camera from keys, screen-edge cursor position, Lean Touch dragging, object following
 * and tweened MoveTo calls. When a Cinemachine virtual camera is assigned it is the transform that
 * moves; otherwise the plain Camera moves. Update gathers the frame's input, applies movement or
 * following, and drags cameraMoveObjects along. LateUpdate then clamps the result to the limit
 * rectangle, so the clamp has the last word each frame. The local input lock, the game's hotkey
 * lock and the debug log window gate keys and cursor scrolling, while dragging is switched by
 * enabling or disabling the LeanDragCamera component. Pixel grid snapping on the
 * PixelPerfectCamera is switched off while the watched position changes and back on once it
 * settles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Ext;
using Common.Unity.Ext;
using Common.Unity.Views;

using Cinemachine;

using DG.Tweening;

using Lean.Touch;

using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace App.View
{
    public class CameraMovement : MonoBehaviour
    {
        private LeanDragCamera leanDragCamera = null;
        private CinemachinePixelPerfect cinemachinePixelPerfect = null;
        private PixelPerfectCamera pixelPerfectCamera = null;
        /// <summary>
        /// Update and MoveTo clear this field directly, bypassing the FollowToObject setter, so an
        /// action press or a MoveTo clears it without raising OnChangeFollow.
        /// </summary>
        private Transform followToObject = null;
        /// <summary>
        /// Set by LockInput and UnlockInput; blocks keys and cursor scrolling in Update, and Start
        /// creates the drag component disabled while it is set.
        /// </summary>
        private bool _lockedInput = false;

        public Action<Transform> OnChangeFollow = null;
        
        [Tooltip("The camera the movement will be done relative to (None = MainCamera)")]
        [SerializeField]
        private Camera camera = null;

        [SerializeField]
        private CinemachineVirtualCamera cinemachineVirtualCamera = null;

        [SerializeField]
        private bool controlByKeys = false;

        [SerializeField]
        private bool controlByDrag = false;

        [SerializeField]
        private bool controlByCursorPosition = false;
        [SerializeField]
        private float speed = 10.0f;
        [SerializeField]
        private bool snapToPixel = false;

        [SerializeField]
        private GameObject[] cameraMoveObjects = null;

        [SerializeField]
        private bool limitMoving = false;

        [SerializeField]
        private Vector2 limitMinMoving = new Vector2();

        [SerializeField]
        private Vector2 limitMaxMoving = new Vector2();

        /// <summary>
        /// Fraction of the viewport on each side that forms the edge-scroll band; a worked example
        /// is in Update.
        /// </summary>
        [SerializeField]
        private float controlByCursorPositionBorderSize = 0.1f;
        [SerializeField]
        private List<GameObject> viewLimiters = new List<GameObject>();

        /// <summary>
        /// Created in Start only when a camera or virtual camera is assigned; otherwise it stays
        /// null, which the null-conditional call in Update tolerates.
        /// </summary>
        private ObservableValue<Vector2> cameraPosition = null;

        /// <summary>
        /// Lets other callers switch on edge scrolling without setting controlByCursorPosition; one
        /// condition returning true is enough.
        /// </summary>
        private List<Func<bool>> controlByCursorPositionConditions = new List<Func<bool>>();

        public Vector2 FollowToObjectOffset { get; set; } = Vector2.zero;

        public Vector2 CameraPosition
        {
            get => CameraTransform.position;
            // Writes only when the moving transform is active in the hierarchy, and the Z of the
            // new position is taken from the real camera.
            set
            {
                Transform cameraTransform = CameraTransform;

                if (cameraTransform.gameObject.activeInHierarchy)
                {
                    cameraTransform.position = camera.transform.position.WithXY(value);
                }
            }
        }

        /// <summary>
        /// When the virtual camera is assigned, all movement is applied to it rather than to the
        /// real camera.
        /// </summary>
        public Transform CameraTransform => cinemachineVirtualCamera ? cinemachineVirtualCamera.transform : camera.transform;

        public Transform FollowToObject
        {
            get => followToObject;
            set
            {
                // Raises the event only on an actual change, so assigning the same transform twice
                // fires it once.
                if (followToObject != value)
                {
                    followToObject = value;

                    OnChangeFollow?.Invoke(value);
                }
            }
        }

        public bool LimitMoving
        {
            get => limitMoving;
            set => limitMoving = value;
        }

        public Vector2 LimitMinMoving
        {
            get => limitMinMoving;
            set => limitMinMoving = value;
        }
        public Vector2 LimitMaxMoving
        {
            get => limitMaxMoving;
            set => limitMaxMoving = value;
        }

        public bool ControlByDrag
        {
            get => controlByDrag;
            set
            {
                controlByDrag = value;

                // The drag component exists only after Start; a value set earlier is stored and
                // applied by Start.
                if (leanDragCamera)
                {
                    leanDragCamera.enabled = value;
                }
            }
        }
        private void Start()
        {
            if (cinemachineVirtualCamera)
            {
                cinemachinePixelPerfect = cinemachineVirtualCamera.gameObject.GetComponent<CinemachinePixelPerfect>();
                // The drag component goes on the virtual camera when there is one, otherwise on
                // the real camera below; it is created if absent.
                leanDragCamera = cinemachineVirtualCamera.gameObject.GetComponentOrCreate<LeanDragCamera>();
                leanDragCamera.Damping = -1.0f;
                leanDragCamera.enabled = controlByDrag && !_lockedInput;
            }

            if (camera)
            {
                pixelPerfectCamera = camera.gameObject.GetComponent<PixelPerfectCamera>();
            }

            if (camera && !leanDragCamera)
            {
                leanDragCamera = camera.gameObject.GetComponentOrCreate<LeanDragCamera>();
                leanDragCamera.Damping = -1.0f;
                leanDragCamera.enabled = controlByDrag && !_lockedInput;
            }

            if (camera || cinemachineVirtualCamera)
            {
                Transform cameraTransform = cinemachineVirtualCamera ? cinemachineVirtualCamera.transform : camera.transform;
                // Watches the moving transform's XY. On a change the callback moves the camera to
                // the nearest pixel if it is off-grid and turns grid snapping off; Update turns it
                // back on when the observable's Update returns false.
                this.cameraPosition = ObservableValue<Vector2>.Create(() => cameraTransform.position,
                    (value) =>
                    {
                        Vector2 closestPixelPosition = value.SnapToPixel();

                        if (!closestPixelPosition.Equals(value))
                        {
                            cameraTransform.MoveTo(closestPixelPosition);
                        }

                        this.DisablePixelSnapping();
                    });
            }
        }

        public void AddControlByCursorPositionCondition(Func<bool> condition)
        {
            controlByCursorPositionConditions.Add(condition);
        }

        public void RemoveControlByCursorPositionCondition(Func<bool> condition)
        {
            controlByCursorPositionConditions.Remove(condition);
        }

        public bool IsControlByCursorPositionCondition()
        {
            // No conditions means no edge scrolling from this source; null entries count as false.
            if (controlByCursorPositionConditions.Count == 0)
            {
                return false;
            }

            return controlByCursorPositionConditions.Any(func => func?.Invoke() ?? false);
        }

        private void EnablePixelSnapping()
        {
            if (pixelPerfectCamera)
            {
                pixelPerfectCamera.gridSnapping = PixelPerfectCamera.GridSnapping.PixelSnapping;
            }
        }

        private void DisablePixelSnapping()
        {
            if (pixelPerfectCamera)
            {
                pixelPerfectCamera.gridSnapping = PixelPerfectCamera.GridSnapping.None;
            }
        }

        public void LockInput()
        {
            _lockedInput = true;

            if (leanDragCamera)
            {
                leanDragCamera.enabled = false;
            }
        }

        public void UnlockInput()
        {
            _lockedInput = false;

            if (leanDragCamera)
            {
                // Dragging comes back only if ControlByDrag is still set.
                leanDragCamera.enabled = controlByDrag;
            }
        }

        private void OnDisable()
        {
            // Acts only when a real camera is assigned; with just a virtual camera, the drag
            // component keeps its state across disable and enable.
            if (camera && leanDragCamera)
            {
                leanDragCamera.enabled = false;
            }
        }

        private void OnEnable()
        {
            if (camera && leanDragCamera)
            {
                leanDragCamera.enabled = controlByDrag;
            }
        }

        private Vector2 GetCursorPosition()
        {
            return Common.Input.UniInput.CursorPosition;
        }

        private void Update()
        {
            // A press of the main action cancels following without raising OnChangeFollow;
            // movement below still runs in the same frame.
            if (Common.Input.UniInput.IsActionDown())
            {
                followToObject = null;
                FollowToObjectOffset = Vector2.zero;
            }

            if (camera)
            {
                float x_move = 0.0f;
                float y_move = 0.0f;

                // Keys are read only when neither the local lock nor the game's hotkey lock is
                // active and the debug log window is hidden.
                if (!_lockedInput && !App.Game.GameController.IsLockedHotKeys)
                {
                    if (!IngameDebugConsole.DebugLogManager.Instance
                        || !IngameDebugConsole.DebugLogManager.Instance.IsLogWindowVisible)
                    {
                        if (controlByKeys)
                        {
                            Vector2 secondaryDirection = Common.Input.UniInput.GetSecondaryDirection();
                            x_move = secondaryDirection.x;
                            y_move = secondaryDirection.y;
                        }
                    }
                }

                // Edge scrolling checks the local lock and the debug window but not the hotkey
                // lock. Where the cursor is in a band, its value overwrites the key value for that
                // axis.
                if (controlByCursorPosition || IsControlByCursorPositionCondition())
                {
                    if ((!IngameDebugConsole.DebugLogManager.Instance
                        || !IngameDebugConsole.DebugLogManager.Instance.IsLogWindowVisible)
                        && !_lockedInput)
                    {
                        Vector2 mousePosition = GetCursorPosition();
                        float borderSize = controlByCursorPositionBorderSize;

                        // Each edge has a band between the inner border (borderSize inside the
                        // viewport) and the outer border (borderSize outside it). With a
                        // 1000-pixel-wide view and 0.1, x in (-100, 100) scrolls left and x in
                        // (900, 1100) scrolls right; a cursor farther outside the window does
                        // nothing.
                        Vector3 minBorder = camera.ViewportToScreenPoint(new Vector3(borderSize, borderSize));
                        Vector3 maxBorder = camera.ViewportToScreenPoint(new Vector3(1.0f - borderSize, 1.0f - borderSize));

                        Vector3 minBorder2 = camera.ViewportToScreenPoint(new Vector3(-controlByCursorPositionBorderSize, -controlByCursorPositionBorderSize));
                        Vector3 maxBorder2 = camera.ViewportToScreenPoint(new Vector3(1.0f + controlByCursorPositionBorderSize, 1.0f + controlByCursorPositionBorderSize));

                        if (mousePosition.y < minBorder.y && mousePosition.y > minBorder2.y)
                        {
                            y_move = -1.0f;
                        }
                        if (mousePosition.y > maxBorder.y && mousePosition.y < maxBorder2.y)
                        {
                            y_move = 1.0f;
                        }

                        if (mousePosition.x < minBorder.x && mousePosition.x > minBorder2.x)
                        {
                            x_move = -1.0f;
                        }
                        if (mousePosition.x > maxBorder.x && mousePosition.x < maxBorder2.x)
                        {
                            x_move = 1.0f;
                        }
                    }
                }

                // Any movement drops following and raises OnChangeFollow(null) on every moving
                // frame. MoveTowards caps the step at speed * deltaTime: with speed 10 at 60 fps,
                // the camera moves about 0.167 units toward localPosition + (x, y), along the
                // diagonal when both are 1.
                if (Math.Abs(x_move) > 0.01f || Math.Abs(y_move) > 0.01f)
                {
                    followToObject = null;
                    FollowToObjectOffset = Vector2.zero;
                    OnChangeFollow?.Invoke(null);


                    Transform cameraTransform = cinemachineVirtualCamera ? cinemachineVirtualCamera.transform : camera.transform;
                    Vector3 nextCameraPosition = Vector3.MoveTowards(cameraTransform.localPosition, cameraTransform.localPosition + new Vector3(x_move, y_move), this.speed * Time.deltaTime);

                    if (snapToPixel)
                    {
                        nextCameraPosition = nextCameraPosition.SnapToPixel();
                    }

                    cameraTransform.localPosition = nextCameraPosition;
                }

                // Following places the real camera and, if present, the virtual camera at the
                // target plus FollowToObjectOffset; both take the real camera's Z.
                if (followToObject)
                {
                    Transform cameraTransform = camera.transform;

                    cameraTransform.position = cameraTransform.position.WithXY(followToObject.transform.position + (Vector3)FollowToObjectOffset);

                    if (cinemachineVirtualCamera)
                    {
                        cinemachineVirtualCamera.transform.position = cameraTransform.position.WithXY(followToObject.transform.position + (Vector3)FollowToObjectOffset);
                    }
                }

                // Attached objects copy the real camera's XY every frame, including while
                // following.
                cameraMoveObjects.ForEach(o => o.transform.position = o.transform.position.WithXY(camera.transform.position));
            }

            // When the observable's Update returns false, grid snapping is switched back on; the
            // change callback in Start is what switches it off.
            if (cameraPosition?.Update() == false)
            {
                EnablePixelSnapping();
            }
        }

        /// <summary>
        /// Cancels following without raising the event. The destination is pixel-snapped and then
        /// either tweened over 0.5 s with OutCirc or set at once, and onDone runs at the end in
        /// both cases.
        /// </summary>
        public void MoveTo(Vector2 position, bool animated = true, Action onDone = null)
        {
            followToObject = null;

            // Only the first active limiter with a RectTransform counts: its width, converted by
            // PixelToRelative, is added to x, shifting the target right.
            foreach (GameObject viewLimiter in viewLimiters)
            {
                if ((viewLimiter != null) && viewLimiter.gameObject.activeInHierarchy
                    && viewLimiter.TryGetComponent(out RectTransform viewLimiterComponent))
                {
                    position += new Vector2(viewLimiterComponent.rect.width, 0.0f).PixelToRelative();
                    break;
                }
            }

            Transform transform = cinemachineVirtualCamera ? cinemachineVirtualCamera.transform : camera.transform;
            Vector3 snappedPosition = transform.position.WithXY(position).SnapToPixel();

            if (animated)
            {
                transform.DOMove(snappedPosition, duration: 0.5f)
                    .SetEase(Ease.OutCirc)
                    .OnComplete(() => onDone?.Invoke());
            }
            else
            {
                transform.position = snappedPosition;
                onDone?.Invoke();
            }
        }

        private void LateUpdate()
        {
            // Runs after Update, so the clamp overrides the frame's key, cursor, drag and follow
            // movement; it needs a real camera assigned even when the virtual camera moves.
            // Example: min (-5, -3), max (5, 3) and position (7, -4) give (5, -3).
            if (this.limitMoving && camera)
            {
                Transform transform = cinemachineVirtualCamera ? cinemachineVirtualCamera.transform : camera.transform;
                Vector2 limitedMovvingPos = transform.position;

                if (limitedMovvingPos.y > this.limitMaxMoving.y)
                {
                    limitedMovvingPos.y = this.limitMaxMoving.y;
                }
                if (limitedMovvingPos.y < this.limitMinMoving.y)
                {
                    limitedMovvingPos.y = this.limitMinMoving.y;
                }

                if (limitedMovvingPos.x < this.limitMinMoving.x)
                {
                    limitedMovvingPos.x = this.limitMinMoving.x;
                }
                if (limitedMovvingPos.x > this.limitMaxMoving.x)
                {
                    limitedMovvingPos.x = this.limitMaxMoving.x;
                }

                transform.position = transform.position.WithXY(limitedMovvingPos);
            }
        }
    }
}
