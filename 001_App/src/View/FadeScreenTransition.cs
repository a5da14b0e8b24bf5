/*
 * Runs a screen transition by fading a sprite's alpha. Prepare makes the sprite transparent, and
 * ShowAtOnce makes it opaque at once. Show and Hide each tween the alpha over half the configured
 * duration, so a show followed by a hide spans the full duration.
 */
using System;
using App.Support;
using Common.Ext;
using Common.View;
using DG.Tweening;
using UnityEngine;

namespace View {
    [RequireComponent(typeof(SpriteRenderer))]
    public class FadeScreenTransition : AbstractScreenTransition {
        private SpriteRenderer spriteRenderer;
        /// <summary>
        /// Caches the renderer that every other method here uses.
        /// </summary>
        protected override void Prepare() {
            this.spriteRenderer = this.GetComponent<SpriteRenderer>();
            this.spriteRenderer.color = this.spriteRenderer.color.WithAlpha(0f);
        }

        protected override void ShowAtOnce() {
            this.spriteRenderer.color = this.spriteRenderer.color.WithAlpha(1f);
        }

        protected override void Show(Action onDone) {
            // Passing true to SetUpdate runs the tween on unscaled time, so it keeps fading while
            // timeScale is 0.
            this.spriteRenderer.DOFade(1f, this.Duration / 2f).SetUpdate(UpdateType.Normal, true).OnComplete(() => {
                    onDone?.InvokeSafe(null);
            });
        }

        protected override void Hide(Action onDone) {
            this.spriteRenderer.DOFade(0f, this.Duration / 2f).SetUpdate(UpdateType.Normal, true).OnComplete(() => {
                onDone?.InvokeSafe(null);
            });
        }
    }
}
