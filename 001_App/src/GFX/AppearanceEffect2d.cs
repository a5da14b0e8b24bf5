/*
 * Plays an appearance effect on a 2D target. Every child SpriteRenderer gets a mask-colored copy
 * one sorting order below it and is made transparent. The target then grows from a reduced scale
 * while bobbing up and down, and after that the original sprites fade back in. Animate drives the
 * sequence: ResetState clears leftovers and builds the masks, the scale tween's completion starts
 * the fade, and the last fade's completion calls Clear to destroy the masks. Tweens are kept in
 * allAnims and mask renderers in maskSpriteRenderers, so Clear can find and remove them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace App.GFX
{
    /// <summary>
    /// Inspector-editable delay, duration and easing for one animation phase. The parameterless
    /// constructor leaves all three at their default values.
    /// </summary>
    [Serializable]
    public class AppearanceAnimationOptions
    {
        [SerializeField]
        private float delay;

        [SerializeField]
        private float duration;

        [SerializeField]
        private Ease ease;

        public float Delay => delay;

        public float Duration => duration;

        public Ease Ease => ease;
        
        public AppearanceAnimationOptions() {}
        
        public AppearanceAnimationOptions(float delay, float duration, Ease ease)
        {
            this.delay = delay;
            this.duration = duration;
            this.ease = ease;
        }
    }
    
    public class AppearanceEffect2d : MonoBehaviour
    {
        /// <summary>
        /// Object that is scaled, bobbed, masked and faded. Awake falls back to this component's
        /// own transform when it is left unset.
        /// </summary>
        [SerializeField]
        private Transform target;
        
        /// <summary>
        /// Material given to every mask sprite. The mask's tint comes from maskColor.
        /// </summary>
        [SerializeField]
        private Material spriteOnlyMaskMaterial;

        [SerializeField]
        private bool animateAtStart = false;

        [SerializeField]
        private UnityEngine.Color maskColor = UnityEngine.Color.white;

        [SerializeField]
        private bool animationScaleEnabled = true;

        [SerializeField]
        private AppearanceAnimationOptions animationScaleOptions = new AppearanceAnimationOptions(0, 2f, Ease.OutCirc);
        
        /// <summary>
        /// Uniform scale the target starts from before growing to 1, so 0.5 starts it at half size.
        /// </summary>
        [SerializeField]
        private float animationScaleFrom = 0.5f;

        [SerializeField]
        private bool animationFadeInEnabled = true;

        [SerializeField]
        private AppearanceAnimationOptions animationFadeInOptions = new AppearanceAnimationOptions(0, 1, Ease.Linear);

        /// <summary>
        /// Mask renderers made by CreateAllMaskSprites, one per child sprite found at creation
        /// time. Clear destroys their GameObjects and empties the list.
        /// </summary>
        private readonly List<SpriteRenderer> maskSpriteRenderers = new List<SpriteRenderer>();

        /// <summary>
        /// Every tween started here, kept so that Clear can kill them while they are still running.
        /// </summary>
        private readonly List<Tweener> allAnims = new List<Tweener>();

        /// <summary>
        /// The looping bob tween, held separately so Clear can rewind it to its starting position
        /// before the kill loop runs.
        /// </summary>
        private Tweener bobAnim;

        private bool _resetDone = false;

        public Transform Target { get => target; set => target = value; }
        
        private void Awake()
        {
            if (!target)
            {
                target = transform;
            }
        }

        private void Start()
        {
            if (animateAtStart)
            {
                Animate();
            }
        }
        
        /// <summary>
        /// Rewinding the bob first puts the target back at its pre-bob local position. Killing
        /// without completion then stops each tween where it is. The lists are emptied so a later
        /// call does not touch killed tweens or destroyed objects.
        /// </summary>
        public void Clear()
        {
            if (this.bobAnim != null && this.bobAnim.IsActive())
            {
                this.bobAnim.Rewind(false);
            }
            this.bobAnim = null;

            foreach (var anim in this.allAnims)
            {
                anim.Kill(false);
            }
            this.allAnims.Clear();
            
            foreach (var renderer in this.maskSpriteRenderers)
            {
                Destroy(renderer.gameObject);
            }
            
            this.maskSpriteRenderers.Clear();
        }

        /// <summary>
        /// Puts the target straight into its final look without animation: tweens are stopped,
        /// masks are removed, scale is set to 1 and every child sprite is made fully opaque.
        /// </summary>
        public void Normalize()
        {
            Clear();

            // reset scaling
            this.target.localScale = Vector3.one;

            // reset opacity
            foreach (var renderer in this.target.GetComponentsInChildren<SpriteRenderer>())
            {
                var col = renderer.color;
                col.a = 1;
                renderer.color = col;
            }
        }
        
        /// <summary>
        /// Prepares the start pose. Creating masks sets each source sprite's alpha to 0, so the
        /// sprites are hidden from here on. The scale is only reduced when scaling is enabled.
        /// </summary>
        public void ResetState()
        {
            Clear();
            
            CreateAllMaskSprites();
            
            if (this.animationScaleEnabled)
            {
                this.target.localScale = Vector3.one * this.animationScaleFrom;
            }

            _resetDone = true;
        }

        /// <summary>
        /// Calling this while a run is in progress restarts it, because ResetState first clears the
        /// previous tweens and masks.
        /// </summary>
        public void Animate()
        {
            this.ResetState();
            
            // The fade starts from the scale phase's completion. When scaling is disabled,
            // TryAnimateScale calls onDone at once, so the fade begins immediately.
            TryAnimateScale(() =>
            {
                TryAnimateFadeIn(() =>
                {
                    _resetDone = false;
                    this.Clear();
                });
            });
        }
        
        /// <summary>
        /// Animate scaling
        /// </summary>
        private void TryAnimateScale(Action onDone = null)
        {
            if (this.animationScaleEnabled)
            {
                // idle
                var moveAnim = this.target
                    .DOLocalMove(Vector3.up * 0.5f, 0.2f)
                    .SetDelay(this.animationScaleOptions.Delay)
                    .SetLoops(99, LoopType.Yoyo)
                    .SetRelative(true)
                    .SetEase(Ease.Linear);

                // The bob moves half a unit up and back in 0.2 s legs for up to 99 loops (about
                // 19.8 s). The scale tween's completion rewinds it, which returns the target to
                // where it started.
                this.allAnims.Add(moveAnim);
                this.bobAnim = moveAnim;
                
                // scale
                this.target.localScale = Vector3.one * this.animationScaleFrom;

                // Uses the same delay as the bob, so both start together. Its completion is the
                // only path to onDone while scaling is enabled.
                var anim = this.target
                    .DOScale(Vector3.one, this.animationScaleOptions.Duration)
                    .SetDelay(this.animationScaleOptions.Delay)
                    .SetEase(this.animationScaleOptions.Ease)
                    .OnComplete(() =>
                    {
                        moveAnim.Rewind(false);
                        onDone?.Invoke();
                    });
                
                this.allAnims.Add(anim);
            }
            else
            {
                onDone?.Invoke();
            }
        }

        /// <summary>
        /// Each child sprite either tweens its alpha to 1 or, when fading is disabled, gets alpha 1
        /// at once. The search also finds the mask renderers, since they are parented to the
        /// sprites, so they receive fade tweens as well. Only the last renderer's tween carries
        /// onDone; all fades share one delay and duration, so they finish together. With no
        /// sprites, or with fading disabled, onDone runs immediately.
        /// </summary>
        private void TryAnimateFadeIn(Action onDone = null)
        {
            Tweener lastAnim = null;
            
            foreach (var renderer in this.target.GetComponentsInChildren<SpriteRenderer>())
            {
                if (this.animationFadeInEnabled)
                {
                    var anim = renderer
                        .DOFade(1, this.animationFadeInOptions.Duration)
                        .SetDelay(this.animationFadeInOptions.Delay)
                        .SetEase(this.animationFadeInOptions.Ease);
                    
                    this.allAnims.Add(anim);

                    lastAnim = anim;
                }
                else
                {
                    var col = renderer.color;
                    col.a = 1;
                    renderer.color = col;
                }
            }

            if (lastAnim == null)
            {
                onDone?.Invoke();
            }
            else
            {
                lastAnim.OnComplete(() =>
                {
                    onDone?.Invoke();
                });
            }
        }
        
        /// <summary>
        /// The renderer array is fetched once before the loop, so masks added during it are not
        /// masked in turn.
        /// </summary>
        private void CreateAllMaskSprites()
        {
            foreach (var renderer in this.target.GetComponentsInChildren<SpriteRenderer>())
            {
                var maskRenderer = CreateMaskSprite(renderer);
                this.maskSpriteRenderers.Add(maskRenderer);
            }
        }

        /// <summary>
        /// The mask copies the sprite, sorting layer and flips. It sits at the source's local
        /// origin with identity rotation and unit scale, so it overlays the source exactly. Sorting
        /// order minus one draws it just behind the source. Setting the source's alpha to 0
        /// afterwards is what hides the sprite until the fade restores it.
        /// </summary>
        private UnityEngine.SpriteRenderer CreateMaskSprite(UnityEngine.SpriteRenderer spriteRenderer)
        {
            var instance = new GameObject(spriteRenderer.name + " [MASK]")
            {
                transform =
                {
                    parent = spriteRenderer.transform,
                    localPosition = UnityEngine.Vector3.zero,
                    localRotation = UnityEngine.Quaternion.identity,
                    localScale = UnityEngine.Vector3.one,
                }
            };
            
            var sr = instance.AddComponent<UnityEngine.SpriteRenderer>();
            
            sr.sprite = spriteRenderer.sprite;
            sr.sharedMaterial = this.spriteOnlyMaskMaterial;
            sr.sortingLayerID = spriteRenderer.sortingLayerID;
            sr.sortingOrder = spriteRenderer.sortingOrder - 1;
            sr.color = this.maskColor;
            sr.flipX = spriteRenderer.flipX;
            sr.flipY = spriteRenderer.flipY;
            
            var color = spriteRenderer.color;
            color.a = 0;
            spriteRenderer.color = color;

            return sr;
        }
    }
}
