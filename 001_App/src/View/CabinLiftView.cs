/*
 * Runs a one-off lift animation. Activate tints the sprite by state, starts a looping working
 * sound and eases this object onto the target. After a half-second pause, it sinks this object and
 * the target together by depth. Then it puts this object back at its starting point and calls
 * onDone. The sound is faded in while moving and faded out when each movement stops.
 */
using System;
using Common;
using Common.Audio;
using DG.Tweening;
using UnityEngine;

namespace View {
    public class CabinLiftView : SingletonPerScene<CabinLiftView> {
        [SerializeField] private Transform target;
        [SerializeField] private SFX workingSFX;
        [SerializeField] private CabinLiftViewState state;
        [SerializeField] private float duration = 3f;
        [SerializeField] private float depth = 10f;
        private Vector2 initialPosition;
        bool busy = false;
        private DmAudioSource workingAudioSource;

        public Transform Target {
            get => this.target;
            set => this.target = value;
        }

        public CabinLiftViewState State {
            get => this.state;
            set => this.state = value;
        }

        void Start() {
            this.initialPosition = this.transform.position;
        }

        /// <summary>
        /// The target and a SpriteRenderer on this object must be set. A state outside the three
        /// listed cases leaves the color as it was.
        /// </summary>
        public void Activate(Action onDone = null) {
            var _sprite = GetComponent<SpriteRenderer>();
            switch (this.state) {
                case CabinLiftViewState.DANGER:
                    _sprite.color = Color.red;
                    break;
                case CabinLiftViewState.WARNING:
                    _sprite.color = Color.yellow;
                    break;
                case CabinLiftViewState.NORMAL:
                    _sprite.color = Color.white;
                    break;
            }
            if (this.workingSFX) {
                // The sound is started looping on this object. Its handle is kept so the later
                // callbacks can fade it out and back in.
                this.workingAudioSource = this.workingSFX.Play(this.gameObject, null, true);
                this.workingAudioSource.SmoothPlay(null);
            }
            this.transform.DOMove(this.target.position, this.duration).SetEase(Ease.OutCubic).OnComplete(() => {
                if (this.workingAudioSource) {
                    this.workingAudioSource.SmoothStop(null);
                }
                // The sink point is measured from where this object stopped, which is the target's
                // position. For example, a target at y=2 with a depth of 10 gives y=-8.
                var _point = this.transform.position + Vector3.down * this.depth;
                this.transform.DOMove(_point, this.duration).SetDelay(0.5f).SetEase(Ease.InCubic);
                this.target.DOMove(_point, this.duration).SetDelay(0.5f).SetEase(Ease.InCubic).OnPlay(() => {
                    if (this.workingAudioSource){
                        this.workingAudioSource.SmoothPlay(null);   
                    }
                }).OnComplete(() => {
                    // Only this object returns to its start; the target is left at the sunk point.
                    this.transform.position = this.initialPosition;
                    if (this.workingAudioSource){
                        this.workingAudioSource.SmoothStop(null);   
                    }
                    onDone?.Invoke();
                });
            });
        }
    }

}
