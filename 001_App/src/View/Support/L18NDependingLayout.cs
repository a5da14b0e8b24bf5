/*
 * Forces an immediate layout rebuild of this object's RectTransform whenever the L18N version
 * changes, so layouts resize to fit the newly translated text.
 */
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Support {
    [AddComponentMenu(".L18N/L18N Depending Layout")]
    public class L18NDependingLayout : MonoBehaviour {
        ObservableValue<ulong> obsLanguage;
        RectTransform rectTransform;
        private void Awake() {
            obsLanguage = L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => {
                // The RectTransform is fetched on the first change and cached for later ones.
                if (rectTransform == null) {
                    rectTransform = GetComponent<RectTransform>();
                }
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }));
        }

        private void LateUpdate() {
            obsLanguage?.Update();
        }
    }
}
