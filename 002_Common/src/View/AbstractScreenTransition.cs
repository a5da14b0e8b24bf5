using System;
using UnityEngine;

namespace Common.View {
  /// <summary>
  /// Covers the screen, runs onMid while it is covered, then uncovers it; the subclass supplies the
  /// look. CameraExtension.Transit finds it under the camera.
  /// </summary>
  public abstract class AbstractScreenTransition : MonoBehaviour {
    [SerializeField]
    private float duration = 1f;

    /// <summary>
    /// Length of a whole transition; covering and uncovering take half each.
    /// </summary>
    public float Duration => duration;

    protected virtual void Awake() {
      Prepare();
    }

    /// <summary>
    /// With noTransition the screen is covered at once and only the uncovering is animated.
    /// </summary>
    public void Transit(Action onMid, Action onEnd, bool noTransition = false) {
      TransitIn(() => {
        onMid?.Invoke();
        Hide(onEnd);
      }, noTransition);
    }

    /// <summary>
    /// Covers the screen and leaves it covered.
    /// </summary>
    public void TransitIn(Action onDone, bool noTransition = false) {
      if (noTransition) {
        ShowAtOnce();
        onDone?.Invoke();
      } else {
        Show(onDone);
      }
    }

    protected abstract void Prepare();
    protected abstract void ShowAtOnce();
    protected abstract void Show(Action onDone);
    protected abstract void Hide(Action onDone);
  }
}
