/*
 * String observable whose BindTo helpers write each new value to a TMP_Text, given directly or
 * found under a RectTransform at change time. Null targets add no binding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX.View {
  public class ViewTextValue: ViewValue<string> {
    public ViewTextValue BindTo(RectTransform uiTransform) {
      if (uiTransform) {
        this.Bind(val => {
          var text = uiTransform.GetComponentInChildren<TMP_Text>();
          if (text) {
            text.text = val;
          }
        });
      }

      return this;
    }

    public ViewTextValue BindTo(TMP_Text uiText) {
      if (uiText != null) {
        this.Bind(val => { uiText.text = val; });
      }

      return this;
    }
  }
}
