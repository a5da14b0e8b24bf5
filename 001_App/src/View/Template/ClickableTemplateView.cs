/*
 * Sets any Button on this object to Navigation.None, so directional input never moves selection
 * onto or off it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Template {
    public class ClickableTemplateView : MonoBehaviour {
        private void Awake() {
            if (gameObject.TryGetComponent<Button>(out var button)) {
                button.navigation = new Navigation {
                    mode = Navigation.Mode.None
                };
            }
        }
    }
}
