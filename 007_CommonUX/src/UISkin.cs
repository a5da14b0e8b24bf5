/*
 * Tags an object with a skin element kind. On Start it looks up a UISkinSystem through the
 * dependency container and, if one is registered, lets it style this object.
 */
using Common.Unity.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
  public class UISkin: MonoBehaviour {
    [SerializeField] UISkinElement element;
    public UISkinElement Element { get => element; set => element = value; }

    [Autowired(AutowiredType.CHILDREN)] TMP_Text uiText;
    [Autowired(AutowiredType.SELF)] Button   uiButton;

    private void Start() {
      if (Common.DI.Dependency.TryGet(out UISkinSystem skins)) {
        skins.ApplySkin(this);
      }
    }
  }
}
