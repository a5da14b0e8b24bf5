/*
 * Makes randomly chosen stars of the noise field play their animation once, at random intervals.
 * Update counts a timer down, redraws it from intervalRange when it expires, then turns a random
 * target count into a per-feed probability.
 */
using System;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace App.View.Space {
  [RequireComponent(typeof(PerlinNoiseFieldView))]
  public class SpaceStarsView : AbstractComponent {
    [SerializeField]        private RangeFloatValue intervalRange = new() { min = 0.5f, max = 2f };
    [SerializeField]        private RangeValue      blinkCountRange;
    [Autowired]             private PerlinNoiseFieldView noiseFieldView;
    private float time;
    private void Start() {
      time = intervalRange.GetRandom();
    }

    private void Update() {
      time -= Time.deltaTime;
      if (time > 0) {
        return;
      }
      // The timer is not reset here, so this camera check repeats each frame until a camera
      // exists.
      if (!Deps.Camera.Exists) {
        return;
      }

      time = intervalRange.GetRandom();

      var feeds           = noiseFieldView.Feeds;
      var total_blink_cnt = blinkCountRange.GetRandom();
      var invisible_cnt = 0;
      for (var i = 0; i < feeds.Count; i++) {
        if (!feeds[i].Animator.Invisible) {
          invisible_cnt++;
        }
      }

      // For example, 3 target blinks over 60 feeds not marked Invisible gives a chance of 0.05 per
      // feed.
      var blink_chance = total_blink_cnt / (float) invisible_cnt;
      if (blink_chance < 0.001f) {
        return;
      }

      var blink_cnt = 0;
      for (var i = 0; i < feeds.Count; i++) {
        var feed = feeds[i];
        try {
          if (feed.Animator.Invisible) { continue; }
          if (feed.SpriteRenderer is null) { continue; }
          if (Random.value <= blink_chance) {
            // The current sprite is captured and put back in the Play callback, so the star ends
            // on the sprite it had before.
            var sprite = feed.SpriteRenderer.sprite;
            feed.Animator.Once = true;
            if (!feed.Animator.Invisible) {
              feed.Animator.Play(() => {
                feed.SpriteRenderer.sprite = sprite;
              });
            }
            blink_cnt++;
          }
        }
        catch (Exception ex) {
          Debug.LogWarning(ex.Message);
        }
      }
    }
  }
}
