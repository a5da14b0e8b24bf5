/*
 * Animates a station lift door between closed and open by playing a sprite sequence forward to
 * open and reversed to close. Open and Close queue completion callbacks that fire when the
 * animation ends, or at once if the door is already in the requested position. Update must run
 * each frame to advance the animation.
 */
namespace App.View.Space {
    using System;
    using System.Linq;
    using UnityEngine;
    using Common.GFX;
    using Common.Audio;
    
    [RequireComponent(typeof(SpriteRenderer))]
    public class SpaceStationLiftDoorView : MonoBehaviour {
        [SerializeField] private Sprite[] frames;
        [SerializeField] private Transform insidePoint;
        [SerializeField] private SFX openSound;
        [SerializeField] private SFX closeSound;
        [SerializeField] private float frameTime = 0.25f;
        private float timeScale = 1f;
        public float TimeScale {
            get { return this.timeScale; }
            // Requires Awake to have run, since the animation object is created there.
            set {
                this.timeScale = value;
                this.procedureSpriteAnimation.TimeScale = value;
            }
        }
        
        public Transform InsidePoint { get { return this.insidePoint; } }

        private bool doorMoving;
        private Action doorMovingDone;
        private bool opened;
        public bool IsOpened { get { return this.opened; } }
        private ProcedureSpriteAnimation procedureSpriteAnimation;

        private void Awake() {
            this.procedureSpriteAnimation = new ProcedureSpriteAnimation(this.GetComponent<SpriteRenderer>()) {
                FrameTime = this.frameTime,
                Frames = this.frames.Length > 0 ? new[] { this.frames[0] } : Array.Empty<Sprite>()
            };
            this.procedureSpriteAnimation.OnEnd += this.AnimationEnd;
            this.procedureSpriteAnimation.TimeScale = this.timeScale;
        }

        private void AnimationEnd() {
            // Each finished animation flips the open flag, so every played sequence must be a full
            // open or close.
            this.opened = !this.opened;
            this.doorMoving = false;
            // The callbacks are detached before invoking, so a callback that calls Open or Close
            // queues onto a fresh list.
            var done = this.doorMovingDone;
            this.doorMovingDone = null;
            done?.Invoke();
        }

        public void Open(Action onDone = null) {
            if(!this.opened) {
                // While an animation is running, a second call starts nothing and only adds its
                // callback to the pending ones.
                if(!this.doorMoving) {
                    this.doorMoving = true;

                    this.procedureSpriteAnimation.Frames = this.frames;
                    this.procedureSpriteAnimation.PlayOnce();

                    if(this.openSound) {
                        this.openSound.Play(new() {
                            Context = this.gameObject,
                            Effect3d = true
                        });
                    }
                }

                this.doorMovingDone += onDone;
            }
            else {
                onDone?.Invoke();
            }
        }

        public void Close(Action onDone = null) {
            if(this.opened) {
                if(!this.doorMoving) {
                    this.doorMoving = true;

                    // Plays the same frames in reverse to close.
                    this.procedureSpriteAnimation.Frames = this.frames.Reverse().ToArray();
                    this.procedureSpriteAnimation.PlayOnce();

                    if(this.closeSound) {
                        this.closeSound.Play(new() {
                            Context = this.gameObject,
                            Effect3d = true
                        });
                    }
                }

                this.doorMovingDone += onDone;
            }
            else {
                onDone?.Invoke();
            }
        }

		private void Update() {
            this.procedureSpriteAnimation?.Update();
        }
	}
}
