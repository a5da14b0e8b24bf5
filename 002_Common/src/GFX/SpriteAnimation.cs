/*
 * Plays a sprite sequence once on the attached SpriteRenderer, forward or backward, spreading
 * Duration evenly over the frames. Animate arms playback, and Update then steps one frame at a
 * time on a per-frame timer, firing OnBeginAnimation before the first frame and OnEndAnimation
 * once the last frame has been reached. AnimateReverse flips the direction for a single run and
 * puts it back from within the end event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Common.GFX {
  [RequireComponent(typeof(SpriteRenderer))]
  public class SpriteAnimation : MonoBehaviour {
    public Sprite[] Sprites { get => sprites; set => sprites = value; }
    public float Duration { get => duration; set => duration = value; }
    public bool Reverse { get => reverse; set => reverse = value; }
    public UnityEvent OnBeginAnimation => onBeginAnimation;
    public UnityEvent OnEndAnimation => onEndAnimation;

    [SerializeField]
    private Sprite[] sprites;
    [SerializeField]
    private bool reverse = false;
    [SerializeField]
    private float duration = 1f;
    private SpriteRenderer spriteRenderer;
    private float frameTime = 0f;
    /// <summary>
    /// -1 means no frame has been shown yet in the current run; Update treats it as the start in
    /// both directions.
    /// </summary>
    private int frameIndex = -1;
    private bool animating;
    /// <summary>
    /// Seconds each sprite stays up, e.g. 1s over 4 sprites gives 0.25s per frame.
    /// </summary>
    private float frameDuration => duration / sprites.Length;
    private UnityEvent onBeginAnimation = new();
    private UnityEvent onEndAnimation = new();
    private void Awake() {
      spriteRenderer = GetComponent<SpriteRenderer>();
    }
    public void Animate() {
      frameIndex = -1;
      animating = true;
    }
    /// <summary>
    /// Flips the direction relative to the current setting, not to forward. The restore listener
    /// removes itself after the first end event, so the flip lasts one run.
    /// </summary>
    public void AnimateReverse() {
      var old = reverse;
      reverse = !old;
      Animate();
      UnityAction restore = null;
      restore = () => {
        reverse = old;
        onEndAnimation.RemoveListener(restore);
      };
      onEndAnimation.AddListener(restore);
    }
    /// <summary>
    /// Time only accumulates on updates that don't swap frames, and a frame swaps once frameTime
    /// exceeds frameDuration. The end event fires on the update after the final frame is shown.
    /// </summary>
    private void Update() {
      if(!animating || sprites.Length == 0)
        return;

      if(!reverse) { 
        if(frameIndex != sprites.Length - 1) {
          if(frameIndex == -1) onBeginAnimation?.Invoke();
          if(frameIndex == -1 || frameTime > frameDuration) {
            frameTime = 0f;
            frameIndex++;
            spriteRenderer.sprite = sprites[frameIndex];
          } else {
            frameTime += Time.deltaTime;
          }
        } else {
          animating = false;
          onEndAnimation?.Invoke();
        }
      } else {
        // Backward runs count down to index 0, starting from the last sprite.
        if(frameIndex != 0) {
          if(frameIndex == -1) onBeginAnimation?.Invoke();
          if(frameIndex == -1 || frameTime > frameDuration) {
            if(frameIndex == -1)
              frameIndex = sprites.Length - 1;
            else
              --frameIndex;
            frameTime = 0f;
            spriteRenderer.sprite = sprites[frameIndex];
          } else {
            frameTime += Time.deltaTime;
          }
          spriteRenderer.sprite = sprites[frameIndex];
        } else {
          animating = false;
          onEndAnimation?.Invoke();
        }
      }
    }
  }
}
