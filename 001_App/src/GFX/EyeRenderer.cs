/*
 * Switches an eye sprite between open, squinted and closed frames and animates blinks by
 * scheduling those switches. sprites and masks are frame lists ordered from open to closed: the
 * first entry is open, the middle one squinted and the last closed. The child SpriteMask takes the
 * mask frame. After a new sprite is set, a SpriteRecolor on the same object, if present, is asked
 * to recolor. The pupil is hidden only by Close.
 */
using UnityEngine;
using Common.Ext;
using Common.Unity.Ext;

namespace App.GFX
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class EyeRenderer : MonoBehaviour
    {
        [SerializeField]
        private Transform pupil;
        
        [SerializeField]
        private Sprite[] sprites;
        
        [SerializeField]
        private Sprite[] masks;
        
        public enum EyeState
        {
            OPENED,
            SQUINTED,
            CLOSED
        }

        private EyeState state = EyeState.OPENED;

        public EyeState State => state;
        
        public Transform Pupil { get => pupil; set => pupil = value; }
        
        public Sprite[] Sprites { get => sprites; set => sprites = value; }
        
        public Sprite[] Masks { get => masks; set => masks = value; }
        
        /// <summary>
        /// Looked up on every access rather than cached. Open and Squint need a SpriteMask on this
        /// object or a child whenever masks is non-empty.
        /// </summary>
        private SpriteMask spriteMask => GetComponentInChildren<SpriteMask>();
        
        private SpriteRenderer spriteRenderer => GetComponent<SpriteRenderer>();
        
        public void Open()
        {
            // Requires at least one sprite; an empty array throws here.
            this.spriteRenderer.sprite = this.sprites[0];
            if (masks.Length > 0)
            {
                this.spriteMask.sprite = this.masks[0];
            }

            if (this.spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
            {
                recolor.Recolor();
            }
            
            this.pupil.gameObject.SetActive(true);
            this.state = EyeState.OPENED;
        }

        /// <summary>
        /// Needs at least two mask frames, otherwise nothing changes, state included. Length / 2
        /// picks the middle frame: index 1 of 3, or index 2 of 4.
        /// </summary>
        public void Squint()
        {
            if (this.masks.Length > 1)
            {
                this.spriteMask.sprite = this.masks[this.masks.Length / 2];
                this.pupil.gameObject.SetActive(true);
                this.state = EyeState.SQUINTED;

                if (this.sprites.Length > 1)
                {
                    this.spriteRenderer.sprite = this.sprites[this.sprites.Length / 2];

                    if (this.spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
                    {
                        recolor.Recolor();
                    }
                }
            }
        }
        
        /// <summary>
        /// The state becomes CLOSED and the pupil is hidden even when only one sprite exists and
        /// the frame stays the same.
        /// </summary>
        public void Close()
        {
            if (this.sprites.Length > 1)
            {
                this.spriteRenderer.sprite = this.sprites[this.sprites.Length - 1];

                if (this.spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
                {
                    recolor.Recolor();
                }
            }
            
            this.state = EyeState.CLOSED;
            this.pupil.gameObject.SetActive(false);
        }

        /// <summary>
        /// Steps are scheduled through SetTimeout coroutines started together at one, two and three
        /// times speed. From a squint, the eye closes at speed and squints again at 2×speed. From
        /// any other state it opens at once, squints at speed, closes at 2×speed and reopens at
        /// 3×speed, so the default 0.15 ends after 0.45 s. onFinish fires with the last step, or at
        /// once when the object is inactive.
        /// </summary>
        public void Blink(float speed = 0.15f, System.Action onFinish = null)
        {
            if (this.gameObject.activeSelf)
            {
                if (state == EyeState.SQUINTED)
                {
                    StartCoroutine(Common.Ext.Utils.SetTimeout(this.Close, speed));
                    StartCoroutine(Common.Ext.Utils.SetTimeout(this.Squint, speed * 2));

                    if (onFinish != null)
                    {
                        StartCoroutine(Common.Ext.Utils.SetTimeout(onFinish, speed * 2));
                    }
                }
                else
                {
                    this.Open();
                    StartCoroutine(Common.Ext.Utils.SetTimeout(this.Squint, speed));
                    StartCoroutine(Common.Ext.Utils.SetTimeout(this.Close, speed * 2));
                    StartCoroutine(Common.Ext.Utils.SetTimeout(this.Open, speed * 3));
                
                    if (onFinish != null)
                    {
                        StartCoroutine(Common.Ext.Utils.SetTimeout(onFinish, speed * 3));
                    }
                }
            }
            else
            {
                onFinish?.Invoke();
            }
        }
    }
}
