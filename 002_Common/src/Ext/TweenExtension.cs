using System;
using DG.Tweening;
using UnityEngine;

namespace Common.Ext {
  /// <summary>
  /// Pop-in and pop-out of panels and windows by scale. The tweens run on unscaled time, as windows
  /// may pause the game (time scale 0) while they show.
  /// </summary>
  public static class TweenExtension {
    private const float Duration = 0.2f;

    /// <summary>
    /// Activates the panel and grows it from nothing to its full size, then calls onComplete.
    /// </summary>
    public static void DOShow(this RectTransform panel, Action onComplete = null) {
      panel.DOKill();
      panel.localScale = Vector3.zero;
      panel.gameObject.SetActive(true);
      panel.DOScale(Vector3.one, Duration)
        .SetEase(Ease.OutBack)
        .SetUpdate(true)
        .OnComplete(() => onComplete?.Invoke());
    }

    /// <summary>
    /// Shrinks the panel to nothing, then deactivates it with its scale restored and calls
    /// onComplete.
    /// </summary>
    public static void DOHide(this RectTransform panel, Action onComplete = null) {
      panel.DOKill();
      panel.DOScale(Vector3.zero, Duration)
        .SetEase(Ease.InBack)
        .SetUpdate(true)
        .OnComplete(() => {
          panel.gameObject.SetActive(false);
          panel.localScale = Vector3.one;
          onComplete?.Invoke();
        });
    }
  }
}
