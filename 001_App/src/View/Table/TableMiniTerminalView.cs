/*
 * Draggable mini terminal on the table that can be shown, closed or toggled, optionally sliding in
 * from or out to a point below its position. While Lean Touch has it selected, camera drag control
 * is switched off, and on release it is switched back on. Its position is recorded on selection
 * and release, so an animated Show brings it back to where it was left. The close button closes it
 * without animation.
 */
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using DG.Tweening;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Table {
    public class TableMiniTerminalView : AbstractComponent {
        [Member] private Button closeButton;
        
        [Autowired] private BoxCollider2D boxCollider2D;
        [Autowired] private LeanSelectable leanSelectable;
        [Autowired] private LeanDragTranslate leanDragTranslate;

        /// <summary>
        /// Tracks the requested state; Toggle relies on this flag rather than on whether the object
        /// is active.
        /// </summary>
        private bool showed = false;

        private Vector2 lastPosition;

        private bool oldControlByDrag;
        
        private void Start() {
            if (closeButton) closeButton.onClick.AddListener(() => Close());
            
            if (leanSelectable) {
                leanSelectable.OnSelect.AddListener(finger => Take());
                leanSelectable.OnSelect.AddListener(finger => Moving());
                
                leanSelectable.OnSelectUp.AddListener(finger => Release());
            }

            // Starting position used by the first animated Show.
            lastPosition = transform.position;
        }

        public void Show(bool animated = false, System.Action onEnd = null) {
            showed = true;

            // The object is activated after the tween is started. Without animation, onEnd runs
            // before the object is activated.
            if (animated)
                AnimateIn(lastPosition, onEnd);
            else
                onEnd?.Invoke();
            
            gameObject.SetActive(true);
        }

        public void Close(bool animated = false, System.Action onEnd = null) {
            showed = false;

            if (animated) {
                AnimateOut(() => {
                    gameObject.SetActive(false);
                    onEnd?.Invoke();
                });
            } else {
                gameObject.SetActive(false);
                onEnd?.Invoke();
            }
        }

        public void AnimateOut(System.Action onEnd = null) {
            // Stops any running tween on the transform, so a slide out cannot overlap a slide in.
            transform.DOKill();
            // Moves 15 units down at a speed of 30 units per second, about half a second, with a
            // back ease, then runs onEnd.
            var to = transform.position - new Vector3(0, 15f);

            transform
                   .DOMoveY(to.y, 30f)
                   .SetSpeedBased()
                   .SetEase(Ease.InBack)
                   .OnComplete(() => onEnd?.Invoke());
        }
        public void AnimateIn(Vector2 position, System.Action onEnd = null) {
            transform.DOKill();
            // Jumps 15 units below the target and rises to it at 30 units per second; for example,
            // a target y of 2 starts from y of -13.
            var from = position - new Vector2(0, 15f);
            transform.MoveTo(from);
            
            transform
                   .DOMoveY(position.y, 30f)
                   .SetSpeedBased()
                   .SetEase(Ease.OutBack)
                   .OnComplete(() => onEnd?.Invoke());
        }
        
        public void Toggle() {
            if (showed) {
                Close();
            } else {
                Show();
            }
        }

        private void Take() {
            // Camera drag is turned off while the terminal is held, so the finger moves the
            // terminal rather than the view.
            if (Dependency.TryGet(out CameraMovement cameraMovement)) {
                oldControlByDrag = cameraMovement.ControlByDrag;
                cameraMovement.ControlByDrag = false;
            }
            
            lastPosition = transform.position;
        }

        /// <summary>
        /// Runs on select, right after Take. It only logs when the origin is outside the main
        /// camera view, and lastPosition is updated either way.
        /// </summary>
        private void Moving() {
            var camera = Camera.main;
            if (boxCollider2D && camera) {
                var origin = (Vector2) transform.position;
                
                if (!camera.InCameraView(origin)) {
                    EditorDebug.Log("Not in camera");
                }
            }
            
            lastPosition = transform.position;
        }

        private void Release() {
            if (Dependency.TryGet(out CameraMovement cameraMovement)) {
                cameraMovement.ControlByDrag = true;
            }
            
            lastPosition = transform.position;
        }
    }
}
