/*
 * Disables raycasts on every child text and image, inactive ones included, then re-enables this
 * object's own Image, so only the root catches pointer hits.
 */
using Common.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
  public class UIButtonBehaviour : MonoBehaviour {
    private void Awake() {
      GetComponentsInChildren<TMP_Text>(true).ForEach(text => text.raycastTarget = false);
      GetComponentsInChildren<Image>(true).ForEach(text => text.raycastTarget = false);
      if (TryGetComponent(out Image self)) {
        self.raycastTarget = true;
      }
    }
  }
}
