/*
 * Sprite observable whose helpers copy each new sprite to an Image (given directly or found under
 * a RectTransform) or to a SpriteRenderer. A null target adds no binding, and each call returns
 * this for chaining.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX.View {
  public class ViewSpriteValue: ViewValue<Sprite> {
    public ViewSpriteValue BindTo(RectTransform rectTransform) {
      if (rectTransform != null) {
        this.Bind((val, oldVal) => {
          // The Image is looked up on every change, not once at bind time.
          var image = rectTransform.GetComponentInChildren<Image>();
          if (image) {
            image.sprite = val;
          }
        });
      }

      return this;
    }

    public ViewSpriteValue BindTo(Image uiImage) {
      if (uiImage != null) {
        this.Bind((val, oldVal) => { uiImage.sprite = val; });
      }

      return this;
    }

    public ViewSpriteValue BindTo(SpriteRenderer spriteRenderer) {
      if (spriteRenderer != null) {
        this.Bind((val, oldVal) => { spriteRenderer.sprite = val; });
      }

      return this;
    }
  }
}
