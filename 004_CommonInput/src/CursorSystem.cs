/*
 * Draws a software cursor on its own overlay canvas and, as a StandaloneInputModule, drives UI
 * events from either the mouse or a joystick. Start hides the OS cursor and builds the canvas and
 * Image through CreateCursor. Each Update then picks the mode, swaps the sprite for the press
 * state, moves cursorPosition and copies it onto the Image's RectTransform. In joystick mode
 * MoveAt and ClickAt turn the stick-driven position into synthetic touch events. The static
 * properties expose this state and fall back to mouse values when no injected instance exists.
 */
using System;
using Common.DI;
using Common.Ext;
using Common.Unity.Components;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Common.Input
{
    using Input = UnityEngine.Input;

    public class CursorSystem : StandaloneInputModule
    {
        private static Inject<CursorSystem> cursorSystem;
        /// <summary>
        /// Reference size for the cursor canvas's CanvasScaler; the sprites scale with the screen
        /// relative to it.
        /// </summary>
        [SerializeField] private Vector2Int referenceResolution = new Vector2Int(640, 360);
        [SerializeField] private CursorKind kindAtStart = CursorKind.Default;
        [SerializeField] private Sprite defaultCursor;
        [SerializeField] private Sprite defaultCursorPressed;
        [Space][SerializeField] private Sprite handCursor;
        [SerializeField] private Sprite handCursorPressed;
        [Space][SerializeField] private Sprite busyCursor;
        [Space][SerializeField] private bool snapToPixel;


        private SpriteRenderer spriteRenderer;

        public static Vector2 CursorPosition => cursorSystem.Exists ? cursorSystem.Get.cursorPosition : Input.mousePosition;

        public static Vector2 LastCursorPosition => cursorSystem.Exists ? cursorSystem.Get.lastCursorPosition : Input.mousePosition;

        public static bool JoystickActived => cursorSystem.Exists && cursorSystem.Get.cursorByJoystick;

        public static bool Pressed => cursorSystem.Exists && cursorSystem.Get.actionPressActive;

        /// <summary>
        /// The getter returns Default when there is no instance. The setter acts only on a live,
        /// enabled instance and only when the kind changes, so assigning the current kind does not
        /// refresh the sprite.
        /// </summary>
        public static CursorKind CursorKind
        {
            get
            {
                if (cursorSystem)
                {
                    return cursorSystem.Get.cursorKind;
                }
                return CursorKind.Default;
            }

            set
            {
                if (cursorSystem && !cursorSystem.Get.destroyed && cursorSystem.Get.enabled && value != cursorSystem.Get.cursorKind)
                {
                    cursorSystem.Get.cursorKind = value;
                    cursorSystem.Get.SetCursorKind(value);
                }
            }
        }


        /// <summary>
        /// cursorPosition is set before CreateCursor, which places the new Image there. The
        /// sceneLoaded handler re-caches the main camera of each loaded scene.
        /// </summary>
        protected override void Start()
        {
            Cursor.visible = false;
            camera = Camera.main;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                camera = Camera.main;
            };
            cursorByJoystick = false;
            if (Input.mousePresent)
                cursorPosition = Input.mousePosition;
            else
                cursorPosition = Vector2.zero;
            cursorKind = kindAtStart;
            CreateCursor();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The CursorKind setter checks this flag, so sprite changes stop reaching an instance
            // that is being torn down.
            destroyed = true;
        }

        private void CreateCursor()
        {
            var cursorCanvasGo = new GameObject("[Cursor Canvas]")
            {
                transform =
                {
                    parent = transform
                }
            };

            var canvas = cursorCanvasGo.AddComponent<Canvas>();
            canvas.pixelPerfect = true;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Overlay mode, overridden sorting and this high order draw the cursor above canvases
            // with a lower order.
            canvas.sortingOrder = 32767;
            canvas.overrideSorting = true;

            var canvasScaler = cursorCanvasGo.AddComponent<CanvasScaler>();
            canvasScaler.referenceResolution = referenceResolution;
            // Expand uses the smaller of the width and height ratios. For example, 1920x1200
            // against 640x360 gives min(3, 3.33) = 3.
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referencePixelsPerUnit = VectorExtension.PixelPerUnit;

            var cursorGo = new GameObject("[Cursor]")
            {
                transform =
                {
                    parent = cursorCanvasGo.transform
                }
            };
            var cursor = cursorGo.AddComponent<UnityEngine.UI.Image>();
            cursor.sprite = defaultCursor;
            cursorImage = cursor;
            this.cursor = cursor.GetComponent<RectTransform>();
            this.cursor.position = this.cursor.position.WithXY(cursorPosition);

            // defaultCursor must be assigned. Sprite.pivot is in pixels while RectTransform.pivot
            // runs 0..1. A 32x32 sprite with pivot (0, 32) gives (0, 1), so its top-left corner
            // sits on cursorPosition.
            Vector2 pivot = defaultCursor.pivot;
            Vector2 normalizedPivot = new Vector2(pivot.x / defaultCursor.rect.size.x, pivot.y / defaultCursor.rect.size.y);
            this.cursor.pivot = normalizedPivot;

            cursor.SetNativeSize();

            // The Image starts hidden. The callback given to Utils.SetTimeout with 0.1 shows it
            // again and reapplies its native size.
            cursor.gameObject.SetActive(false);
            StartCoroutine(Utils.SetTimeout(() =>
            {
                cursor.gameObject.SetActive(true);
                cursor.SetNativeSize();
            }, 0.1f));
        }

        /// <summary>
        /// The pressed variant is used only when pressed is true and that sprite is assigned.
        /// Finger and Busy fall back to defaultCursor when unassigned, and None clears the sprite.
        /// </summary>
        private void SetCursorKind(CursorKind kind, bool pressed = false)
        {
            var cursorSprite = kind switch
            {
                CursorKind.Default => pressed && defaultCursorPressed ? defaultCursorPressed : defaultCursor,
                CursorKind.Finger => handCursor == null ? defaultCursor : ((pressed && handCursorPressed) ? handCursorPressed : handCursor),
                CursorKind.Busy => busyCursor == null ? defaultCursor : busyCursor,
                CursorKind.None => null,
                _ => defaultCursor
            };
            cursorImage.sprite = cursorSprite;
            cursorImage.SetNativeSize();
            // With no sprite there is no pivot to read, so the method stops after clearing the
            // Image.
            if (cursorSprite == null)
                return;
            Vector2 pivot = cursorSprite.pivot;
            Vector2 normalizedPivot = new Vector2(pivot.x / cursorSprite.rect.size.x, pivot.y / cursorSprite.rect.size.y);
            cursor.pivot = normalizedPivot;
        }

        /// <summary>
        /// Builds a touch at pos and feeds it to the base module's touch press handling. The Touch
        /// keeps fingerId 0, so every synthetic event reuses one pointer, and a press, its drags
        /// and its release stay paired.
        /// </summary>
        private void ClickAt(Vector2 pos, bool pressed, bool released)
        {
            Input.simulateMouseWithTouches = true;
            PointerEventData pointer = GetTouchPointerEventData(new Touch { position = pos }, out _, out _);
            ProcessTouchPress(pointer, pressed, released);
        }

        /// <summary>
        /// Uses the same synthetic touch as ClickAt but runs only move processing, so hover follows
        /// the joystick cursor.
        /// </summary>
        private void MoveAt(Vector2 pos)
        {
            Input.simulateMouseWithTouches = true;
            PointerEventData pointer = GetTouchPointerEventData(new Touch { position = pos }, out _, out _);
            ProcessMove(pointer);
        }

        private void Update()
        {
            // Any joystick button press switches to joystick mode; a left mouse click switches
            // back.
            if (!cursorByJoystick && UniInput.IsJoystickDown())
                cursorByJoystick = true;
            else if (cursorByJoystick && Input.GetMouseButtonDown(0))
                cursorByJoystick = false;

            // Runs in both modes: it keeps the current kind and toggles only its pressed sprite.
            if (UniInput.IsActionDown())
            {
                SetCursorKind(cursorKind, true);
            }
            else if (UniInput.IsActionUp())
            {
                SetCursorKind(cursorKind);
            }

            if (cursorByJoystick)
            {
                var hor = Input.GetAxis("Horizontal");
                var ver = Input.GetAxis("Vertical");
                if (new Vector2(hor, ver) == Vector2.zero)
                {
                    hor = Input.GetAxis("Joystick Alt Horizontal");
                    ver = Input.GetAxis("Joystick Alt Vertical");
                }
                // Integer division: a screen height of 1080 gives 3 and 900 gives 2.
                var SPEED = Screen.height / 360;
                lastCursorPosition = cursorPosition;
                // The target lies 6 * SPEED pixels along the stick, and each step is capped at 200
                // * SPEED pixels per second. At full right stick, SPEED 3 and 60 fps, the target
                // is 18 pixels away but the cap allows 10.
                cursorPosition = Vector3.MoveTowards(cursorPosition, cursorPosition + new Vector2(hor, ver) * 6f * SPEED, (200 * SPEED) * Time.deltaTime);
                if (cursorPosition.x < 0) cursorPosition.x = 0;
                if (cursorPosition.y < 0) cursorPosition.y = 0;
                if (cursorPosition.x > Screen.width) cursorPosition.x = Screen.width;
                if (cursorPosition.y > Screen.height) cursorPosition.y = Screen.height;
                if (!lastCursorPosition.Equals(cursorPosition))
                {
                    MoveAt(cursorPosition);
                }

                // While a press is held, each frame sends a touch that is neither press nor
                // release, so a drag follows the cursor. This runs before the down check, so a
                // press's first frame sends only the press.
                if (actionPressActive)
                {
                    ClickAt(cursorPosition, false, false);
                }

                if (!actionPressActive && UniInput.IsActionDown())
                {
                    actionPressActive = true;
                    ClickAt(cursorPosition, true, false);
                }
                else if (UniInput.IsActionUp())
                {
                    actionPressActive = false;
                    ClickAt(cursorPosition, false, true);
                }
            }
            else
            {
                // Mouse mode leaves pointer events to the base module, drops any joystick press
                // and follows the mouse.
                actionPressActive = false;
                cursorPosition = Input.mousePosition;
            }
            // The clamp runs in both modes, so a mouse position outside the window still keeps the
            // cursor on screen.
            if (cursorPosition.x < 0) cursorPosition.x = 0;
            if (cursorPosition.y < 0) cursorPosition.y = 0;
            if (cursorPosition.x > Screen.width) cursorPosition.x = Screen.width;
            if (cursorPosition.y > Screen.height) cursorPosition.y = Screen.height;
            if (snapToPixel)
            {
                cursorPosition = cursorPosition.SnapToPixel();
            }

            Cursor.visible = false;
            cursor.position = cursor.position.WithXY(cursorPosition);
        }

        private CursorKind cursorKind = CursorKind.Default;
        private RectTransform cursor;
        private Image cursorImage;
        private Camera camera;
        private Vector2 cursorPosition;
        private Vector2 lastCursorPosition;

        private bool cursorByJoystick;
        private bool actionPressActive;

        private bool destroyed;
    }
}
