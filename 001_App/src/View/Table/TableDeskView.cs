/*
 * Pulses the desk's Light sprite in a given color between transparent and half opacity until
 * stopped, then fades it out.
 */
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using DG.Tweening;
using UnityEngine;

namespace App.View.Table {
    public class TableDeskView : AbstractComponent {
        [Member("Light")] private SpriteRenderer light;

        public void StartFlashing(Color color, float duration = 0.4f) {
            light.DOKill();
            light.color = color.WithAlpha(0);
            // Killing this yoyo loop, from StopFlashing or a new StartFlashing, runs OnKill, which
            // starts a fade back to zero.
            light.DOFade(0.5f, duration).SetLoops(-1, LoopType.Yoyo).OnKill(() => { light.DOFade(0, duration).Play(); }).Play();
        }

        public void StopFlashing() {
            light.DOKill(true);
        }
    }
}
