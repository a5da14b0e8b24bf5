/*
 * Drives a mouth sprite between an idle frame and randomly chosen talking frames, and can bob the
 * transform with a looping relative DOTween move while talking. Talk and ShutUp set the state that
 * Update reads, and Update swaps talking frames on a timer. Every displayed sprite comes from
 * recoloured copies built once, on first use, through a SpriteRecolor on the same object if there
 * is one. ShowCustom replaces the idle sprite for a while and schedules a coroutine whose restore
 * action puts the previous idle sprite back.
 */
using DG.Tweening;
using System;
using UnityEngine;
using Common;
using Common.Ext;

namespace App.GFX
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class MouthAnimation : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] talkSprites;

        [SerializeField]
        private Sprite[] talkSpritesRecolored;

        [SerializeField]
        private Sprite noneSprite;

        [SerializeField]
        private Sprite noneSpriteRecolored;

        public float ShiftDuration { get; set; } = 0.2f;
        /// <summary>
        /// Only TALK makes Update cycle frames; in any other state the sprite stays as last set.
        /// </summary>
        private MouthAnimationState state;
        private SpriteRenderer spriteRenderer;
        private float animTime;
        /// <summary>
        /// -1 means no talking frame is shown; otherwise it is the index into talkSpritesRecolored
        /// of the current frame.
        /// </summary>
        private int animIndex = -1;
        private bool recolored;
        private Vector2 initialTalkPosition;
        private Coroutine customTimeout;
        /// <summary>
        /// Undo action for the custom sprite now on screen; ShowCustom sets it, and it is run
        /// either by its timeout or by the next ShowCustom.
        /// </summary>
        private Action customRestore;

        public Sprite NoneSprite
        {
            get { return noneSprite; }
            set { noneSprite = value; }
        }
        public Sprite[] TalkSprites
        {
            get { return talkSprites; }
            set { talkSprites = value; }
        }
        /// <summary>
        /// Relative local offset the mouth moves to and back from while talking; null means no
        /// movement. ShiftDuration is the time of one leg of that yoyo.
        /// </summary>
        public Vector2? ShiftOffsetMax { get; set; } = null;

        void Start()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            // Falls back to the sprite the renderer starts with as the idle frame.
            if (!noneSprite) noneSprite = spriteRenderer.sprite;
            initialTalkPosition = transform.position;
        }

        /// <summary>
        /// Builds the recoloured idle and talk sprites a single time, and the flag stops later
        /// calls from rebuilding them. Without a SpriteRecolor, the recoloured fields share the
        /// original sprite and array.
        /// </summary>
        void Recolor()
        {
            if (recolored) return;
            // Public methods can run before Start, so the renderer is fetched here too.
            if (!spriteRenderer) spriteRenderer = GetComponent<SpriteRenderer>();

            if (spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
            {
                noneSpriteRecolored = recolor.TryRecolor(noneSprite);
                talkSpritesRecolored = new Sprite[talkSprites.Length];
                for (var i = 0; i < talkSprites.Length; i++)
                {
                    talkSpritesRecolored[i] = recolor.TryRecolor(talkSprites[i]);
                }
            }
            else
            {
                noneSpriteRecolored = noneSprite;
                talkSpritesRecolored = talkSprites;
            }

            recolored = true;
        }

        public void ShutUp()
        {
            Recolor();
            // Rewinding first returns the transform to where the looping shift began, and then the
            // tweens are killed, so a relative shift from Talk never leaves the mouth displaced.
            transform.DORewind();
            transform.DOKill(true);
            state = MouthAnimationState.NONE;
            spriteRenderer.sprite = noneSpriteRecolored;
            animIndex = -1;
        }

        public void Talk()
        {
            Recolor();
            // Same reset as in ShutUp, so calling Talk again does not stack relative offsets.
            transform.DORewind();
            transform.DOKill(true);
            state = MouthAnimationState.TALK;
            animIndex = -1;
            animTime = 0f;
            // With no talk frames the idle sprite stays and animIndex remains -1.
            if (talkSprites.Length > 0)
            {
                animIndex = GameRandom.Default.Range(0, talkSpritesRecolored.Length);
                spriteRenderer.sprite = talkSpritesRecolored[animIndex];
            }

            if (ShiftOffsetMax.HasValue)
            {
                // SetRelative adds the offset to the current local position, and Yoyo with -1
                // loops moves there and back until the next ShutUp or Talk kills it.
                transform
                    .DOLocalMove(ShiftOffsetMax.Value, ShiftDuration)
                    .SetRelative()
                    .SetLoops(-1, LoopType.Yoyo);
            }
        }

        /// <summary>
        /// Replaces the idle sprite for good, recolouring it when a SpriteRecolor is present; it
        /// does not change the sprite shown right now.
        /// </summary>
        public void SetDefault(Sprite sprite)
        {
            Recolor();
            noneSprite = sprite;
            noneSpriteRecolored = sprite;

            if (spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
            {
                noneSpriteRecolored = recolor.TryRecolor(sprite);
            }
        }

        public void ShowCustom(Sprite sprite, float duration = 3f)
        {
            // ShutUp leaves the TALK state, so Update will not overwrite the custom sprite.
            ShutUp();
            // A pending custom sprite is restored first, so the sprites saved below are the real
            // defaults and not the previous custom one.
            if (customTimeout != null)
            {
                StopCoroutine(customTimeout);
                customTimeout = null;
                customRestore();
            }
            var oldNoneSprite = noneSprite;
            var oldNoneSpriteRecolored = noneSpriteRecolored;
            noneSprite = sprite;
            noneSpriteRecolored = sprite;
            // True only when TryRecolor returned a new sprite, whose generated texture the restore
            // action must destroy.
            var recolored = false;
            if (spriteRenderer.TryGetComponent<SpriteRecolor>(out var recolor))
            {
                noneSpriteRecolored = recolor.TryRecolor(sprite);
                recolored = noneSpriteRecolored != sprite;
            }
            spriteRenderer.sprite = noneSpriteRecolored;
            var customRecolored = noneSpriteRecolored;
            customRestore = () =>
            {
                if (recolored)
                {
                    DestroyImmediate(customRecolored.texture);
                }
                noneSprite = oldNoneSprite;
                noneSpriteRecolored = oldNoneSpriteRecolored;
                spriteRenderer.sprite = noneSpriteRecolored;
            };
            // The timeout clears its handle before restoring, so a later ShowCustom does not run
            // the same restore a second time.
            customTimeout = StartCoroutine(Utils.SetTimeout(() =>
            {
                customTimeout = null;
                customRestore();
            }, duration));
        }

        void Update()
        {
            if (state == MouthAnimationState.TALK)
            {
                // Frames change once more than 0.09 s has built up. At 60 fps (about 0.0167 s a
                // frame) that is every sixth frame, because five frames give only about 0.083 s.
                animTime += Time.deltaTime;
                if (talkSprites.Length > 0 && animTime > 0.09f)
                {
                    animTime = 0f;
                    animIndex = GameRandom.Default.Range(0, talkSpritesRecolored.Length);
                    spriteRenderer.sprite = talkSpritesRecolored[animIndex];
                }
            }
        }
    }
}
