/*
 * Asset holding the ordered step sprites that UISpriteProgress picks from by progress fraction,
 * created from the Style/SpriteProgress menu.
 */
using UnityEngine;

namespace Common.UX.Style {
  [CreateAssetMenu(fileName = "SpriteProgressStyle", menuName = "Style/SpriteProgress", order = 50)]
  public class SpriteProgressStyle: ScriptableObject {
    [SerializeField] private Sprite[] stepSprites = default;

    public Sprite[] StepSprites =>  stepSprites;
  }
}
