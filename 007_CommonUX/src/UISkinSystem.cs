/*
 * Holds button styling set in the inspector and applies it to UISkin components that reach it
 * through dependency lookup. ApplySkin picks a method by element kind, and CUSTOM and PANEL match
 * no case, so nothing changes for them. Button styling sets the Image sprite and tint, and sets up
 * an ImageHoverEffect to swap color or sprite on hover when those options are on.
 */
using Common.Ext;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
  [System.Serializable]
  public class UISkinSystemButton {
    [SerializeField] Color color = Color.white;
    [SerializeField] Sprite background;
    [SerializeField] bool hoverSwapColorEnabled;
    [SerializeField] Color hoverSwapColor;
    [SerializeField] bool hoverSwapBackgroundEnabled;
    [SerializeField] Sprite hoverSwapBackground;

    public Color  Color                      => color;
    public Sprite Background                 => background;
    public bool   HoverSwapColorEnabled      => hoverSwapColorEnabled;
    public Color  HoverSwapColor             => hoverSwapColor;
    public bool   HoverSwapBackgroundEnabled => hoverSwapBackgroundEnabled;
    public Sprite HoverSwapBackground        => hoverSwapBackground;
  }

  public class UISkinSystem: MonoBehaviour {
    public UISkinSystemButton Button => button;

    [SerializeField] UISkinSystemButton button = new UISkinSystemButton();

    public void ApplySkin(UISkin uiSkin) {
      switch (uiSkin.Element) {
        case UISkinElement.BUTTON:
          ApplyButton(uiSkin);
          break;
        case UISkinElement.LABEL:
          ApplyLabel(uiSkin);
          break;
      }
    }

    private void ApplyButton(UISkin uiSkin) {
      // Adds an Image if there is none, so even a bare object gets a background.
      var uiImage = uiSkin.gameObject.GetComponentOrCreate<Image>();
      uiImage.sprite = button.Background;
      uiImage.color  = button.Color;
      // The hover effect is always added. When a swap flag is off, its options on the effect are
      // not touched.
      var imageHover = uiSkin.gameObject.GetComponentOrCreate<ImageHoverEffect>();
      if (button.HoverSwapColorEnabled) {
        imageHover.ColorSwap = true;
        imageHover.Color     = button.HoverSwapColor;
      }
      if (button.HoverSwapBackgroundEnabled) {
        imageHover.SpriteSwap = true;
        imageHover.Sprite     = button.HoverSwapBackground;
      }
    }
    private void ApplyLabel(UISkin uiSkin) { 
       
    }

  }
}
