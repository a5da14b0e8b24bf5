/*
 * Drives one layered eye: a base sprite, an optional mask, a pupil and three lid sprites, all
 * taken from the selected variant of an eyes data set, with the set's defaults used where the
 * variant has no pupil or lid art. Render assigns the sprites and mask interaction and then
 * reapplies the stored lid state; Start calls it once if eyes are set and the variant is not
 * negative. A lid state is shown by swapping the base sprite to half-closed or closed art, by
 * toggling lid renderers, or both. Blink, LookAtTemporarily and ToState run on timers or
 * coroutines and share the blinking flag, while Update advances any frame animation.
 */
using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Common.GFX;
using Common.Ext;
using Common.Unity.Ext;
using App.GFX;
using App.Game;

namespace App.View
{
    public class FaceEyeView : MonoBehaviour
    {
        /// <summary>
        /// Lid renderer states: EMPTY shows no lid, UP the top lid, DOWN the bottom lid, UP_DOWN
        /// both, and FULL the full lid. PARTLY_FULL shows the full lid at a different offset; when
        /// the variant has closed or half-closed art, UP, DOWN and PARTLY_FULL use the half-closed
        /// sprite and FULL the closed one.
        /// </summary>
        public enum LidState
        {
            EMPTY,
            UP,
            DOWN,
            PARTLY_FULL,
            FULL,
            UP_DOWN
        }

        [SerializeField] LidState state;
        [SerializeField] global::DataTypes.AlienRaceEyes eyes;
        [SerializeField] int eyeVariant;
        [SerializeField] uint seed;
        [SerializeField] SpriteRenderer spriteRenderer;
        [SerializeField] SpriteMask maskRenderer;
        [SerializeField] SpriteRenderer pupilRenderer;
        [SerializeField] SpriteRenderer lidTopRenderer;
        [SerializeField] SpriteRenderer lidBottomRenderer;
        [SerializeField] SpriteRenderer lidFullRenderer;
        /// <summary>
        /// Seeded in Start and again whenever Seed is set; it drives the idle blink chance and the
        /// idle animation's randomization.
        /// </summary>
        Unity.Mathematics.Random random;
        /// <summary>
        /// True while a blink, or a ToState to anything other than UP, is in progress; Blink,
        /// LookAtTemporarily and ToState all check it.
        /// </summary>
        bool blinking = false;
        Vector2Int lookAtTo = Vector2Int.zero;

        public LidState State
        {
            get { return state; }
            set
            {
                state = value;
                // SetLidState also writes state, and it applies the change at once, so currentEye
                // must resolve.
                SetLidState(value);
            }
        }

        public uint Seed
        {
            get { return seed; }
            set
            {
                seed = value;
                random = new Unity.Mathematics.Random(seed);
            }
        }

        public int EyeVariant
        {
            get { return eyeVariant; }
            // Does not re-render; call Render afterwards to show the new variant.
            set { eyeVariant = value; }
        }

        public global::DataTypes.AlienRaceEyes Eyes
        {
            get { return eyes; }
            set { eyes = value; }
        }

        public Vector2Int LookAtTo { get => lookAtTo; }

        /// <summary>
        /// Null when the index is outside the variant list, e.g. eyeVariant 3 with three variants
        /// or -1.
        /// </summary>
        global::DataTypes.AlienRaceEye currentEye => (eyeVariant >= 0 && eyeVariant <= eyes.Variants.Count - 1) ? eyes.Variants[eyeVariant] : null;
        /// <summary>
        /// The pupil and lid getters fall back to the set's defaults when the variant is null or
        /// leaves that sprite unset.
        /// </summary>
        Sprite currentEyePupil => currentEye?.Pupil ?? eyes.DefaultPupil;
        Sprite currentEyeLid => currentEye?.Lid ?? eyes.DefaultLid;
        Sprite currentEyeLidFull => currentEye?.LidFull ?? eyes.DefaultLidFull;
        public int SortingOrder
        {
            get
            {
                return spriteRenderer.sortingOrder;
            }
            set
            {
                spriteRenderer.sortingOrder = value;
                if (pupilRenderer) pupilRenderer.sortingOrder = value + 1;
                // Layering example with value 10: base 10, pupil 11, lids 12, and the mask below
                // covers 10 to 13. Lids are updated only when all three lid renderers exist.
                if (lidFullRenderer && lidBottomRenderer && lidTopRenderer) lidFullRenderer.sortingOrder = lidBottomRenderer.sortingOrder = lidTopRenderer.sortingOrder = value + 2;
                if (maskRenderer)
                {
                    maskRenderer.backSortingOrder = value;
                    maskRenderer.frontSortingOrder = value + 3;
                }
            }
        }
        public SpriteRenderer[] SkinRenderers
        {
            get
            {
                // The lid renderers are included only when all three exist; otherwise just the
                // base renderer is returned.
                if (lidTopRenderer != null && lidBottomRenderer != null && lidFullRenderer != null) return new SpriteRenderer[] { spriteRenderer, lidTopRenderer, lidBottomRenderer, lidFullRenderer };
                return new SpriteRenderer[] { spriteRenderer };
            }
        }
        public Sprite Sprite
        {
            set
            {
                spriteRenderer.sprite = value;
                // Reapplies a SpriteRecolor on the same object, if any, so that each swapped
                // sprite is recolored too.
                if(TryGetComponent(out SpriteRecolor recolor))
                {
                    recolor.Recolor();
                }
            }
        }

        void Start()
        {
            random = new Unity.Mathematics.Random(seed);
            // A variant index beyond the list still passes this check.
            if (eyes != null && eyeVariant > -1) Render();
        }
        public void Idle()
        {
            SetupSpriteIdleAnimation();
            SetLidState(LidState.EMPTY);
            // Cycle first runs after 1 second and then repeats every second until StopIdle cancels
            // it.
            InvokeRepeating("Cycle", 1f, 1f);
        }
        public void StopIdle()
        {
            // Without an animation Update advances nothing, so the eye keeps whatever frame it
            // shows now.
            _spriteAnimation = null;
            CancelInvoke("Cycle");
        }
        void Cycle()
        {
            // NextInt(4) yields 0 to 3, giving a one-in-four chance of a blink each second.
            if (random.NextInt(4) == 0) Blink(0.1f);
        }

        ProcedureSpriteAnimation _spriteAnimation;
        void Update()
        {
            _spriteAnimation?.Update();
        }

        void SetupSpriteIdleAnimation()
        {
            global::DataTypes.AlienRaceEye eyes = currentEye;
            // The looping frames are the base sprite, if not null, followed by the idle frames,
            // started at a point chosen by the shared random; a variant without idle frames gets
            // no animation.
            if (eyes.IdleAnimationSprites != null && eyes.IdleAnimationSprites.Length > 0)
            {
                _spriteAnimation = new ProcedureSpriteAnimation(spriteRenderer)
                {
                    Frames = new Sprite[] { eyes.Sprite }.Where(it => it != null).Concat(eyes.IdleAnimationSprites).ToArray(),
                    FrameTime = eyes.IdleAnimationFrameTime,
                    Once = false,
                    OnEnd = null
                };
                _spriteAnimation.Randomize(random);
            }
            else
            {
                _spriteAnimation = null;
            }
        }

        public void Render()
        {
            global::DataTypes.AlienRaceEye eyes = currentEye;

            SetupSpriteIdleAnimation();
            // The lid state is applied last because SetLidState may replace this base sprite with
            // half-closed or closed art.
            spriteRenderer.sprite = eyes.Sprite;
            if (maskRenderer) maskRenderer.sprite = eyes.Mask;
            if (pupilRenderer) pupilRenderer.sprite = currentEyePupil;
            // Both lids share one sprite, and the top one is flipped vertically below.
            if (lidTopRenderer) lidTopRenderer.sprite = lidBottomRenderer.sprite = currentEyeLid;
            if (lidFullRenderer) lidFullRenderer.sprite = currentEyeLidFull;
            if (lidTopRenderer) lidTopRenderer.flipY = true;
            if (lidBottomRenderer) lidBottomRenderer.flipY = false;

            // The lids and pupil are drawn only inside the mask, clipping them to the eye shape;
            // the pupil gets this only when all three lid renderers also exist.
            if (lidBottomRenderer && lidTopRenderer && lidFullRenderer) lidFullRenderer.maskInteraction = lidBottomRenderer.maskInteraction = lidTopRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            if (pupilRenderer && lidBottomRenderer && lidTopRenderer && lidFullRenderer) pupilRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
            SetLidState(state);
        }

        /// <summary>
        /// Uses one of three paths: the variant's blink frames, a timed sequence of lid states, or
        /// an immediate callback when neither is available.
        /// </summary>
        public void Blink(float speed = 0.1f, Action onFinished = null, bool closed = false)
        {
            global::DataTypes.AlienRaceEye eyes = currentEye;

            if (eyes.BlinkAnimationSprites != null && eyes.BlinkAnimationSprites.Length > 0)
            {
                blinking = true;
                _spriteAnimation = new ProcedureSpriteAnimation(spriteRenderer)
                {
                    Frames = eyes.BlinkAnimationSprites,
                    FrameTime = eyes.BlinkAnimationFrameTime,
                };
                // Once the blink frames finish, the flag clears, the callback runs and the idle
                // animation is rebuilt.
                _spriteAnimation.PlayOnce(() =>
                {
                    blinking = false;
                    onFinished?.Invoke();
                    SetupSpriteIdleAnimation();
                });
            }
            else if (lidBottomRenderer && lidTopRenderer && lidFullRenderer || eyes.ClosedSprite || eyes.HalfClosedSprite)
            {

                // If a blink is already running, this call returns without invoking onFinished.
                if (!blinking)
                {
                    blinking = true;
                    LidState oldState = state;
                    if (state != LidState.UP || state != LidState.EMPTY)
                    {
                        state = LidState.EMPTY;
                    }
                    // Trace with speed 0.1 and oldState DOWN: EMPTY now, UP at 0.2, PARTLY_FULL at
                    // 0.3, FULL at 0.4 and DOWN restored at 0.5. Starting from UP, the first steps
                    // are skipped: PARTLY_FULL at 0.2, FULL at 0.3, restore at 0.4.
                    float endTime = speed;
                    if (oldState != LidState.UP)
                    {
                        SetLidState(LidState.EMPTY);
                        GM.AfterSeconds(endTime += speed, () =>
                        {
                            SetLidState(LidState.UP);
                        });
                    }
                    GM.AfterSeconds(endTime += speed, () =>
                   {
                       SetLidState(LidState.PARTLY_FULL);
                   });
                    GM.AfterSeconds(endTime += speed, () =>
                   {
                       SetLidState(LidState.FULL);
                       // With closed set, the eye stays FULL, and the flag and callback are
                       // handled at this step because no restore step is scheduled.
                       if (closed)
                       {
                           blinking = false;
                           onFinished?.Invoke();
                       }
                   });
                    if (!closed) GM.AfterSeconds(endTime += speed, () =>
                   {
                       SetLidState(oldState);
                       blinking = false;
                       onFinished?.Invoke();
                   });
                }
            } else
            {
                // Invoking the callback at once lets callers that chain on it continue even when
                // the eye cannot blink.
                onFinished?.Invoke();
            }
        }

        public void LookAt(Vector2Int to)
        {
            if (pupilRenderer)
            {
                // The target is stored only when a pupil renderer exists.
                lookAtTo = to;
                Vector3 size = currentEye.Sprite.bounds.size;
                float xper8 = size.x / 8, yper8 = size.y / 8;
                // Only the sign of each component matters, times an eighth of the sprite size: for
                // a 1 by 0.5 unit sprite, (5, -2) gives (0.125, -0.0625).
                Vector2 angle = new Vector2((to.x >= 0 ? (to.x == 0 ? 0 : 1) : -1) * xper8, (to.y >= 0 ? (to.y == 0 ? 0 : 1) : -1) * yper8);
                Vector3 scale = transform.localScale;
                // A negative scale multiplies the offset, so a scale of -1 mirrors it.
                if (scale.x < 0) angle.x *= scale.x;
                if (scale.y < 0) angle.y *= scale.y;
                if (eyes.PupilFlippedX) angle.x *= -1;
                if (eyes.PupilFlippedY) angle.y *= -1;
                Transform tpupil = pupilRenderer.transform;
                // Only x and y are replaced; z is kept, and the result is snapped to the pixel
                // grid.
                tpupil.localPosition = tpupil.localPosition.WithXY(angle).SnapToPixel();
            }
        }
        /// <param name="lifetime">In seconds</param>
        public void LookAtTemporarily(Vector2Int to, float lifetime = 3f)
        {
            // After lifetime seconds the pupil returns to this earlier target.
            Vector2Int oldLookAtTo = lookAtTo;
            if (!blinking)
            {
                // Positive y shows the DOWN lid and negative y the UP lid for the same lifetime;
                // zero leaves the lids alone, and so does an active blink, although the pupil
                // still moves.
                if (to.y > 0)
                {
                    ToState(LidState.DOWN, lifetime);
                }
                else if (to.y < 0)
                {
                    ToState(LidState.UP, lifetime);
                }
            }
            LookAt(to);
            StartCoroutine(Utils.SetTimeout(() =>
            {
                LookAt(oldLookAtTo);
            }, lifetime));
        }
        /// <param name="lifetime">In seconds</param>
        public void ToState(LidState state, float lifetime = 2f)
        {
            // UP may interrupt a blink and never sets the flag; any other state sets it until
            // restored, or retries every 0.25 seconds while a blink runs.
            if (!blinking || state == LidState.UP)
            {
                LidState oldState = this.state;
                if (state != LidState.UP) blinking = true;
                SetLidState(state);
                StartCoroutine(Utils.SetTimeout(() =>
                {
                    // This restores the state captured when the call started, not any state set in
                    // between.
                    SetLidState(oldState);
                    if (state != LidState.UP) blinking = false;
                }, lifetime));
            }
            else StartCoroutine(Utils.SetTimeout(() => ToState(state, lifetime), 0.25f));
        }
        void SetLidState(LidState state)
        {
            this.state = state;
            global::DataTypes.AlienRaceEye eyes = currentEye;
            // The art-swap path and the lid-renderer path below can both run for one eye.
            if (eyes.ClosedSprite || eyes.HalfClosedSprite) switch (state)
                {
                    case LidState.UP:
                    case LidState.DOWN:
                    case LidState.PARTLY_FULL:
                        Sprite = eyes.HalfClosedSprite ? eyes.HalfClosedSprite : eyes.Sprite;
                        break;
                    case LidState.FULL:
                        Sprite = eyes.ClosedSprite ? eyes.ClosedSprite : eyes.Sprite;
                        break;
                    default:
                        Sprite = eyes.Sprite;
                        break;
                }
            if (lidBottomRenderer && lidTopRenderer && lidFullRenderer)
            {
                // All lids are hidden first, so each state enables exactly the ones it needs.
                lidTopRenderer.gameObject.SetActive(false);
                lidBottomRenderer.gameObject.SetActive(false);
                lidFullRenderer.gameObject.SetActive(false);

                // The full lid's default offset is minus height/2.1, e.g. -0.476 for a 1-unit
                // sprite; PARTLY_FULL uses height/3.9 instead, giving -0.256.
                lidFullRenderer.transform.localPosition = lidFullRenderer.transform.localPosition.WithY(-eyes.Sprite.bounds.size.y / 2.1f).SnapToPixel();
                // Sprite rect height is measured in pixels: eyes 8 or fewer pixels tall shift the
                // bottom lid up and the top lid down by 0.0625, while taller eyes keep both at 0.
                if (eyes.Sprite.rect.height <= 8)
                {
                    lidBottomRenderer.transform.localPosition = lidBottomRenderer.transform.localPosition.WithY(0.0625f).SnapToPixel();
                    lidTopRenderer.transform.localPosition = lidTopRenderer.transform.localPosition.WithY(-0.0625f).SnapToPixel();
                }
                else
                {
                    lidBottomRenderer.transform.localPosition = lidBottomRenderer.transform.localPosition.WithY(0).SnapToPixel();
                    lidTopRenderer.transform.localPosition = lidTopRenderer.transform.localPosition.WithY(0).SnapToPixel();
                }

                switch (state)
                {
                    case LidState.EMPTY:
                        break;
                    case LidState.UP:
                        lidTopRenderer.gameObject.SetActive(true);
                        break;
                    case LidState.DOWN:
                        lidBottomRenderer.gameObject.SetActive(true);
                        break;
                    case LidState.UP_DOWN:
                        lidTopRenderer.gameObject.SetActive(true);
                        lidBottomRenderer.gameObject.SetActive(true);
                        break;
                    case LidState.PARTLY_FULL:
                        lidFullRenderer.gameObject.SetActive(true);
                        lidFullRenderer.transform.localPosition = lidFullRenderer.transform.localPosition.WithY(-eyes.Sprite.bounds.size.y / 3.9f).SnapToPixel();
                        break;
                    case LidState.FULL:
                        lidFullRenderer.gameObject.SetActive(true);
                        break;
                }
            }
        }
    }
}
