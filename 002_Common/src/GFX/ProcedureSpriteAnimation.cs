/*
 * Frame animation stepped by the caller's Update calls rather than by a component. It adds scaled
 * delta time, derives the frame as elapsed time divided by FrameTime modulo the frame count, and
 * puts that sprite on a SpriteRenderer or an Image. It loops by default; in once mode it stops on
 * the last frame and fires OnEnd. FrameTime starts at 0 and must be set positive before Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = Unity.Mathematics.Random;

namespace Common.GFX
{
    public class ProcedureSpriteAnimation {
        public float TimeScale {
            get => timeScale;
            set => timeScale = value;
        }

        private float timeScale = 1;
            
        public bool PingPong { get; set; }
            
        public bool Once {
            get => once; 
            set => once = value;
        }

        public float FrameTime {
            get => frameTime;
            set => frameTime = value;
        }

        /// <summary>
        /// Raised on the Update that shows the last frame in once mode.
        /// </summary>
        public Action OnEnd;
        /// <summary>
        /// Receives the new frame index and the previous one.
        /// </summary>
        public Action<int, int> OnPlay;
            
        private float frameTime;
        private Sprite[] frames;
        private bool once;
        private bool onceFired;

        public Sprite[] Frames {
            get => frames;
            set {
                frames = value;
                // Assigning frames restarts from the first frame and re-arms once mode.
                Reset();
            }
        }

        private float frameTimeLeft;
        /// <summary>
        /// -1 means no frame has been shown yet, so the first Update always assigns a sprite.
        /// </summary>
        private int frameIndex = -1;
        private int prevFrameIndex = -1;

        private readonly SpriteRenderer spriteRenderer;
        private readonly Image image;

        public ProcedureSpriteAnimation(SpriteRenderer spriteRenderer) {
            this.spriteRenderer = spriteRenderer;
        }
            
        public ProcedureSpriteAnimation(Image image) {
            this.image = image;
        }

        public void Reset() {
            frameTimeLeft = 0;
            frameIndex = -1;
            prevFrameIndex = -1;
            onceFired = false;
        }

        /// <summary>
        /// Registers a handler that removes itself after it fires, so onEnd runs only once; once
        /// stays true afterwards.
        /// </summary>
        public void PlayOnce(Action onEnd = null) {
            once = true;
            void OnEndInternal() {
                OnEnd -= OnEndInternal;
                onEnd?.Invoke();
            }
            OnEnd += OnEndInternal;
            Reset();
        }

        public void Randomize() {
            // Adds up to 10 s of animation time so that several instances do not play in step.
            frameTimeLeft += UnityEngine.Random.Range(0f, 10f);
        }
            
        public void Randomize(Random random) {
            frameTimeLeft += random.NextFloat(0, 10);
        }
            
        public void RandomizeFrameRate() {
            // Jitters the frame time by ±25%: 0.1 becomes a value in 0.075..0.125. The jitter
            // compounds on repeated calls.
            var diff = frameTime * 0.25f;
            frameTime = UnityEngine.Random.Range(frameTime - diff, frameTime + diff);
        }

        /// <summary>
        /// Copies only timing, so the two play the same frame only if their frame counts match.
        /// </summary>
        public void SyncWith(ProcedureSpriteAnimation other) {
            frameTime = other.frameTime;
            frameTimeLeft = other.frameTimeLeft;
        }

        public void Update(Action<int,int> onFrameChange = null, bool setNativeSize = true, bool onlyCalc = false) {
            if (frames == null || frames.Length == 0)
            {
                return;
            }
            // Equivalent to once && onceFired: a finished one-shot stays on its last frame.
            if (once && (!once || onceFired))
            {
                return;
            }
            frameTimeLeft += Time.deltaTime * timeScale;
            // With FrameTime 0.1 and 4 frames, 0.35 s gives frame 3 and 0.45 s gives 4 % 4 = 0,
            // wrapping around.
            var index  = (int) (frameTimeLeft / frameTime) ;
            index %= frames.Length;
            if (index != frameIndex)
            {
                if (once)
                {
                    // A wrap that skipped the last frame is caught here. If the frame goes from 2
                    // (previous 1) straight to 0, then 0 < 1, so it is clamped to the last frame.
                    if (index < prevFrameIndex)
                    {
                        index = frames.Length - 1;
                    }

                    if (index == frames.Length - 1)
                    {
                        index = frames.Length - 1;
                        onceFired = true;
                    }
                }

                prevFrameIndex = frameIndex;
                frameIndex = index;
                if (frameIndex >= 0)
                {
                    // onlyCalc advances the frame state and callbacks without touching the
                    // renderer.
                    if (!onlyCalc)
                    {
                        if (spriteRenderer)
                        {
                            spriteRenderer.sprite = frames[frameIndex];    
                        }

                        if (image)
                        {
                            image.sprite = frames[frameIndex];
                            if (setNativeSize)
                            {
                                // SetNativeSize resizes the Image's RectTransform to the sprite's
                                // pixel size.
                                image.SetNativeSize();
                            }
                        }
                    }
                        
                    onFrameChange?.Invoke(frameIndex, prevFrameIndex);
                    OnPlay?.Invoke(frameIndex, prevFrameIndex);
                    // OnEnd fires after OnPlay, on the Update that shows the last frame.
                    if (onceFired)
                    {
                        OnEnd?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Only hides the renderer; timing keeps advancing on each Update.
        /// </summary>
        public void Hide()
        {
            if (spriteRenderer)
            {
                spriteRenderer.enabled = false;
            }

            if (image)
            {
                image.enabled = false;
            }
        }

        public void Show()
        {
            if (spriteRenderer)
            {
                spriteRenderer.enabled = true;
            }

            if (image)
            {
                image.enabled = true;
            }
        }
    }
}
