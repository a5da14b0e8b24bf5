/*
 * Makes a lamp sprite flicker at random times, swapping between its original sprite and one or
 * more flicker sprites. Update counts time toward the next scheduled flicker and calls Flicker
 * when it is due. Flicker resets that counter, picks the next gap, and passes Utils.SetTimeout a
 * callback that ends the flicker and restores the original sprite. While a flicker is active,
 * Update alternates the sprite at short random intervals.
 */
using Common.Ext;
using System.Linq;
using UnityEngine;

namespace Common.GFX {
  [RequireComponent(typeof(SpriteRenderer))]
  public class SpriteLampFlickerAnimation : MonoBehaviour {
    [SerializeField]
    private Sprite flickerSpite;
    [SerializeField]
    private Sprite[] flickerSprites;
    /// <summary>
    /// Range in seconds (min, max) between automatic flickers.
    /// </summary>
    [SerializeField]
    private Vector2 period = new(5f, 15f);
    /// <summary>
    /// Range in seconds (min, max) for how long each automatic flicker lasts.
    /// </summary>
    [SerializeField]
    private Vector2 duration = new(0.4f, 1.5f);
    private SpriteRenderer spriteRenderer;
    private Sprite originalSprite;
    private bool flickerEnabled;
    private float flickerTimeLeft;
    private float nextFlickerTimeLeft;
    private float nextFlickerPeriod;
    /// <summary>
    /// Random delay before the next sprite swap during a flicker; it is rerolled on every swap.
    /// </summary>
    private float flickerTimePeriod = 0.25f;

    private void Awake() {
      spriteRenderer = GetComponent<SpriteRenderer>();
    }
    private void Start() {
      nextFlickerPeriod = Random.Range(period.x, period.y);
      // The sprite assigned at start is taken as the lamp's lit state and is restored after every
      // flicker.
      originalSprite = GetComponent<SpriteRenderer>().sprite;
    }
    private void OnEnable() {
      nextFlickerPeriod = Random.Range(period.x, period.y);
      flickerEnabled = false;
      nextFlickerTimeLeft = 0f;
    }
    private void OnDisable() {
      flickerEnabled = false;
      nextFlickerTimeLeft = 0f;
    }
    public void Flicker(float period) {
      flickerEnabled = true;
      nextFlickerTimeLeft = 0f;
      // The next gap is measured from this call, so it includes this flicker's length plus one
      // second. For example, a 1s flicker with period (5, 15) schedules the next one between 7s
      // and 17s away.
      nextFlickerPeriod = Random.Range(period + 1f + this.period.x, period + 1f + this.period.y);
      StartCoroutine(Utils.SetTimeout(() => {
        flickerEnabled = false;
        spriteRenderer.sprite = originalSprite;
      }, period));
    }
    /// <summary>
    /// The phase is judged from the sprite currently shown, so any sprite from either field counts
    /// as the flickered state.
    /// </summary>
    private bool IsFlickerSprite(Sprite sprite)
      => flickerSpite == sprite || flickerSprites.Contains(sprite);
    private Sprite RandomFlickerSprite() {
      if(flickerSprites == null || flickerSprites.Length == 0)
        return flickerSpite;
      else
        return flickerSprites[Random.Range(0, flickerSprites.Length)];
    }
    private void Update() {
      // Skipped only when there is no single flicker sprite and the array is empty.
      if(!(!flickerSpite && flickerSprites?.Length == 0)) {
        nextFlickerTimeLeft += Time.deltaTime;
        if(nextFlickerTimeLeft > nextFlickerPeriod) {
          // The update that starts a flicker does no swap; alternation begins on the following
          // updates.
          Flicker(Random.Range(duration.x, duration.y));
        } else if(flickerEnabled) {
          flickerTimeLeft += Time.deltaTime;
          if(flickerTimeLeft >= (flickerTimePeriod)) {
            flickerTimeLeft = 0f;
            // From a flicker sprite the lamp returns to the original for up to 0.3s. Otherwise it
            // shows a random flicker sprite for up to 0.25s.
            if(IsFlickerSprite(spriteRenderer.sprite)) {
              spriteRenderer.sprite = originalSprite;
              flickerTimePeriod = Random.Range(0f, 0.3f);
            } else {
              spriteRenderer.sprite = RandomFlickerSprite();
              flickerTimePeriod = Random.Range(0f, 0.25f);
            }
          }
        }
      }
    }
  }
}
