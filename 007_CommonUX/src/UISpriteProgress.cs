/*
 * Shows a progress value as one of a style's step sprites, on an Image or otherwise on a
 * SpriteRenderer of the same object. The value's fraction between min and max picks the sprite
 * index, and the last sprite is kept for values near max. After the first sprite is shown, the
 * setters skip changes under 0.001. Start throws if no style is set.
 */
using Common.UX.Style;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
  public class UISpriteProgress : MonoBehaviour {
    [SerializeField] private SpriteProgressStyle style;
    [SerializeField] float min   = default;
    [SerializeField] private float max   = 1;
    [SerializeField] float value = default;

    private bool initialized;

    public SpriteProgressStyle Style { get => style; set {
        style = value;
        UpdateUI();
      }
    }

    public float Min => min;
    public float Max => max;
    public float Value {
      get => value;
      set => SetProgress(value);
    }

    private void SetSprite(Sprite sprite) {
      if (TryGetComponent(out Image uiImage)) {
        uiImage.sprite = sprite;
        uiImage.SetNativeSize();
      } else if (TryGetComponent(out SpriteRenderer renderer)) {
        renderer.sprite = sprite;
      }
    }

    private void Start() {
      if (Style == null) {
        throw new System.Exception(name + ".UISpriteProgress.styles is not set");
      }

      UpdateUI();
    }

    public void SetProgress(float value) {
      // Until a sprite has been shown, every call redraws, even if the value matches the
      // serialized one.
      if (!initialized || System.Math.Abs(this.value - value) > 0.001f) {
        this.value = value;
        UpdateUI();
      }
    }

    public void SetAll(float value, float min, float max) {
      if (!initialized || System.Math.Abs(value - this.value) > 0.001f || System.Math.Abs(this.min - min) > 0.001f || System.Math.Abs(this.max - max) > 0.001f) {
        this.min   = min;
        this.max   = max;
        this.value = value;
        UpdateUI();
      }
    }

    /// <summary>
    /// Redraws right away when the value is edited in the inspector.
    /// </summary>
    private void OnValidate() {
      UpdateUI();
    }

    private void UpdateUI() {
      if (style && style.StepSprites != null && style.StepSprites.Length != 0) {
        var spriteCount = style.StepSprites.Length;
        var range       = max - min;
        var f           = (value - min) / range;

        // With 4 sprites, min 0 and max 1, a value of 0.5 gives floor(2.0) = 2, and 1.0 gives 4,
        // which is clamped to 3.
        var index = Mathf.FloorToInt(spriteCount * f);

        if (index >= spriteCount) {
          index = spriteCount - 1;
        }

        // The last sprite needs at least 99% of max, so 0.9 (index 3) drops to 2.
        if (index == spriteCount - 1 && value < max * 0.99f) {
          index--;
        }

        // Values below min give a negative index, which is clamped to the first sprite.
        if (index < 0) {
          index = 0;
        }

        SetSprite(style.StepSprites[index]);
        initialized = true;
      }
    }
  }
}
