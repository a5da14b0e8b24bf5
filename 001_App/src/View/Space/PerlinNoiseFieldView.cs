/*
 * Fills the attached BoxCollider2D's area with copies of template prototypes, chosen by Perlin
 * noise sampled on a grid. Start hides the prototypes and runs Generate, which clears old copies
 * and steps across the collider size. At each cell it instantiates a matching template as a child
 * and records a feed holding its Transform, SpriteRenderer and ProcedureSpriteAnimator for readers
 * of Feeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using UnityEngine;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

namespace App.View.Space {
  [Serializable]
  public class PerlinNoiseFieldViewTemplate {
    public GameObject          prototype;
    public RangeFloatValue     noise;
  }

  public readonly struct PerlinNoiseFieldViewTemplateFeed {
    public readonly Transform Transform;
    public readonly SpriteRenderer SpriteRenderer;
    public readonly ProcedureSpriteAnimator Animator;

    public PerlinNoiseFieldViewTemplateFeed(Transform transform) {
      Transform = transform;
      SpriteRenderer = transform.GetComponent<SpriteRenderer>();
      Animator = transform.GetComponent<ProcedureSpriteAnimator>();
    }
  }

  [UseInjectionOnlyInEditor, RequireComponent(typeof(BoxCollider2D))]
  public class PerlinNoiseFieldView : AbstractComponent {
    [SerializeField]        private PerlinNoiseFieldViewTemplate[] templates;
    [SerializeField]        private bool                           randomize = true;
    [SerializeField]        private float                          stepScale = 1f;
    [SerializeField, Autowired] private BoxCollider2D              collider2D;

    public IReadOnlyList<PerlinNoiseFieldViewTemplateFeed> Feeds => feeds;
    private readonly List<PerlinNoiseFieldViewTemplateFeed> feeds = new ();
    private void Start() {
      // Prototypes are hidden so they do not show themselves; each copy is activated explicitly
      // after it is instantiated.
      foreach (var it in templates) { it.prototype.SetActive(false); }
      Generate();
    }

    public void Clear() {
      foreach (var it in feeds) {
        // Destroys immediately so that earlier copies are gone before Generate adds new ones in
        // the same call.
        DestroyImmediate(it.Transform.gameObject);
      }
      feeds.Clear();
    }

    public void Generate() {
      Clear();
      var bounds = collider2D.bounds;
      var pixel_size = 1f / VectorExtension.PixelPerUnit;
      // Grid spacing is stepScale pixels in world units; for example, with PixelPerUnit 32 and
      // stepScale 2 it is 0.0625.
      var step = pixel_size * stepScale;
      var noise_offset_x = randomize ? Random.Range(0f, 100f) : 0f;
      var noise_offset_y = randomize ? Random.Range(0f, 100f) : 0f;
      var size = bounds.size;
      var tf = Transform;
      var start_position = tf.position;
      for (var y = 0f; y < size.y; y+=step) {
        for (var x = 0f; x < size.x; x+=step) {
          var noise = Mathf.PerlinNoise(x + noise_offset_x, y + noise_offset_y);

          var template = templates
                        .Where(it => it.noise.min <= noise && noise <= it.noise.max)
                        .Randomized()
                        .FirstOrDefault();

          // Cells whose sample matches no template stay empty. The jitter is added to the loop
          // counters, so it also shifts later cells of the row and column.
          if (template != null) {
            if (randomize) {
              x += Random.Range(-pixel_size * 3.5f, pixel_size * 3.5f);
              y += Random.Range(-pixel_size * 3.5f, pixel_size * 3.5f);
            }
            // Subtracting half the size centres the grid on the transform: with a size of 4 by 2,
            // cell (0,0) lands 2 left of it and 1 below it.
            var instance = Instantiate(template.prototype, start_position + new Vector3(x, y) - new Vector3(size.x / 2, size.y / 2),
                                       Quaternion.identity, Transform);
            instance.SetActive(true);

            var instance_tf = instance.transform;
            feeds.Add(new PerlinNoiseFieldViewTemplateFeed(instance_tf ));

            //let feed snap position to pixel perfect translation
            instance_tf.SnapToPixel();
          }
        }
      }
    }
  }
}
