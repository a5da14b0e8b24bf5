/*
 * Base MonoBehaviour for floating HUD elements whose methods return the instance, so callers chain
 * placement, background, icon, slide and fade calls, then hide or destroy. Awake finds a
 * CanvasGroup if none is serialized and creates one shared container that survives scene loads.
 * Start moves the view into that container unless SetParent ran first. Slide methods share one
 * slide tween and FadeOut one fade tween, and each finishes and kills the previous tween before
 * storing its own.
 */
using App.Game;
using Common.DI;
using Common.Input;
using Common.Unity.Ext;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    public abstract class HUDView : MonoBehaviour
    {
        [SerializeField] protected Image uiImage;
        [SerializeField] protected Image uiBackgroundImage;
        
        [SerializeField] private CanvasGroup canvasGroup;
        
        private Transform _transform;
        private bool _parentAssigned;
        /// <summary>
        /// Static, so every HUD view shares one container; DontDestroyOnLoad keeps it across scene
        /// loads.
        /// </summary>
        protected static Transform hudCacheContainer;
        
        /// <summary>
        /// The first access stores transform; later accesses reuse the cached value.
        /// </summary>
        protected Transform Transform => _transform != null ? _transform : _transform = transform;
        
        /// <summary>
        /// Kept so the next slide or KillAnimations can reach the running tween.
        /// </summary>
        protected TweenerCore<Vector3, Vector3, VectorOptions> slideTweener;
        protected TweenerCore<float, float, FloatOptions> fadeTweener;

        /// <summary>
        /// Runs at subsystem registration, so a container reference from a previous play session is
        /// not reused when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            hudCacheContainer = null;
        }

        protected virtual void Awake()
        {
            if (!canvasGroup)
            {
                canvasGroup = GetComponentInChildren<CanvasGroup>();
            }
            // Unity's bool conversion is also false for a destroyed container, so a new one is
            // created in that case too.
            if (!hudCacheContainer)
            {
                hudCacheContainer = new GameObject("[HUDS]").transform;
                DontDestroyOnLoad(hudCacheContainer);
            }
        }

        private void Start()
        {
            // Start runs after Awake and before the first frame. A parent requested through
            // SetParent earlier in the same frame is kept.
            if (!_parentAssigned)
            {
                Transform.parent = hudCacheContainer;
            }
        }

        public HUDView ShowAt(IWithHudPositions withHudPositions, Vector2 offset = default)
        {
            ShowAt((Vector3)withHudPositions.GetHudPosition(), offset);
            return this;
        }

        public HUDView SetParent(Transform parent)
        {
            // Set before Start runs, so Start keeps this parent instead of moving the view into
            // the shared container.
            _parentAssigned = true;
            Transform.parent = parent;
            return this;
        }

        public HUDView ShowAt(Vector3 position, Vector2 offset = default)
        {
            // The offset adds only X and Y, and the sum is snapped after the offset is applied.
            Transform.position = (position + (Vector3)offset).SnapToPixel();
            // Checks activeSelf, so a view under an inactive parent stays hidden.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            return this;
        }

        public HUDView ShowAtLocal(Vector3 localPosition, Vector2 offset = default)
        {
            Transform.localPosition = (localPosition + (Vector3)offset).SnapToPixel();
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            return this;
        }

        public HUDView ShowAtCursor(Vector2 offset = default)
        {
            // The cursor world position is applied through WithXY and snapped; ShowAt then adds
            // the offset and snaps again.
            return ShowAt(Transform.position.WithXY(UniInput.CursorWorldPosition).SnapToPixel(), offset);
        }
        
        public HUDView ShowAtCamera(Vector2 offset = default)
        {
            // Apply receives default(Vector3) as its fallback, and the Vector2 cast drops the
            // camera's Z.
            return ShowAt(Transform.position.WithXY((Vector2)Deps.Camera.Apply(instance => instance.transform.position, default(Vector3))).SnapToPixel(), offset);
        }

        public HUDView ShowAt(Transform target, Vector2 offset = default)
        {
            return ShowAt(target.position, offset);
        }

        public HUDView SortingLayer(string sortingLayer)
        {
            // The true argument lets the search include inactive children.
            Transform.GetComponentInChildren<Canvas>(true).sortingLayerName = sortingLayer;
            return this;
        }

        public virtual HUDView WithoutBackground()
        {
            if (uiBackgroundImage)
            {
                uiBackgroundImage.enabled = false;
            }
            return this;
        }
        
        public virtual HUDView WithBackground()
        {
            if (uiBackgroundImage)
            {
                uiBackgroundImage.enabled = true;
            }
            return this;
        }
        
        public HUDView WithIcon(Sprite icon)
        {
            if (uiImage)
            {
                uiImage.sprite = icon;
                // A null sprite hides the icon object, and SetNativeSize runs only when there is a
                // sprite to size to.
                uiImage.gameObject.SetActive(icon != null);
                
                if(icon != null) uiImage.SetNativeSize();
            }
            return this;
        }
        
        public HUDView SlideUp(float duration = 2f)
        {
            // Complete first moves the old slide to its end, so the new relative move starts
            // there. Example: two SlideUp calls finish 3 units above the start.
            slideTweener?.Complete();
            slideTweener?.Kill();

            // SetRelative makes 1.5 an offset from the current Y, not an absolute height.
            slideTweener = Transform.DOMoveY(1.5f, duration).SetRelative().Play();
            return this;
        }
        
        public HUDView SlideDownAndFadeOut(float duration = 2f, float fadeDelay = 1.75f)
        {
            // The slide and fade run together. With defaults, the fade starts at 1.75 s, lasts 1
            // s, and reaches zero at 2.75 s, after the 2 s slide.
            SlideDown(duration);
            return FadeOut(fadeDelay);
        }
        
        public HUDView SlideUpAndFadeOut(float duration = 2f, float fadeDelay = 1.75f)
        {
            SlideUp(duration);
            return FadeOut(fadeDelay);
        }
        
        public HUDView SlideDown(float duration = 2f)
        {
            slideTweener?.Complete();
            slideTweener?.Kill();

            slideTweener = Transform.DOMoveY(-1.5f, duration).SetRelative();
            return this;
        }
        
        public HUDView SlideUpYoyo(float duration = 0.75f)
        {
            slideTweener?.Complete();
            slideTweener?.Kill();

            // A loop count of -1 repeats forever, and Yoyo moves 1 unit up and back.
            slideTweener = Transform.DOMoveY(1f, duration).SetLoops(-1, LoopType.Yoyo).SetRelative();

            return this;
        }
        
        public HUDView SlideUpRestart(float duration = 0.75f)
        {
            slideTweener?.Complete();
            slideTweener?.Kill();

            // Restart jumps back to the start position at each loop.
            slideTweener = Transform.DOMoveY(1f, duration).SetEase(Ease.Flash).SetLoops(-1, LoopType.Restart).SetRelative();
            
            return this;
        }
        
        public HUDView KillAnimations()
        {
            // Kill without Complete leaves the view wherever the tween stopped.
            slideTweener?.Kill();
            fadeTweener?.Kill();
            
            slideTweener = null;
            fadeTweener = null;
            
            return this;
        }

        public HUDView FadeOut(float delay = 1.75f)
        {
            if (canvasGroup)
            {
                fadeTweener?.Complete();
                fadeTweener?.Kill();
                // Fades to alpha 0 over 1 second; FadeReset sets alpha back to 1.
                fadeTweener = canvasGroup.DOFade(0, 1f).SetDelay(delay);
            }

            return this;
        }
        
        public HUDView FadeReset()
        {
            if (canvasGroup)
            {
                canvasGroup.alpha = 1;
            }

            return this;
        }

        public virtual HUDView AutoDestroy(float delay = 1.75f)
        {
            Destroy(gameObject, delay);
            return this;
        }
        
        public virtual HUDView Dispose()
        {
            // Hides the view, stops both tweens, then calls Destroy, which Unity carries out at
            // the end of the frame.
            Hide();
            KillAnimations();			
            
            Destroy(gameObject);
            return this;
        }

        public void Hide()
        {
			// Only deactivates the view; it stays in the hierarchy, and any ShowAt call activates
			// it again.
			gameObject.SetActive(false);
        }
    }
}
