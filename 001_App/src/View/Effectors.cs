/*
 * Extension methods that turn a Unity object into an ObservableValueChange handler, which writes
 * each new value into that object and ignores the old value. Each handler first checks the target
 * against null. With Unity's overloaded equality, this check also catches destroyed objects, so a
 * handler that fires after its view is gone does nothing.
 */
using TMPro;
using Common.Types;
using Common.Unity;
using Common.Unity.Views;
using Common.UX;
using UnityEngine;
using UnityEngine.UI;

namespace App.View {

    public static class Effectors {
        /// <summary>
        /// Shows the object when the value is true and hides it when the value is false.
        /// </summary>
        public static ObservableValueChange<bool> EffectorOfActive(this GameObject gameObject) {
            return new ObservableValueChange<bool>((value, oldValue) => {
                                                       if (gameObject != null) {
                                                           gameObject.SetActive(value);
                                                       }
                                                   });
        }

        /// <summary>
        /// A null sprite hides the image; otherwise the image is shown at the sprite's native size.
        /// </summary>
        public static ObservableValueChange<Sprite> Effector(this Image uImage) {
            return new ObservableValueChange<Sprite>((value, oldValue) => {
                                                         if (uImage != null) {
                                                             uImage.sprite = value;
                                                             uImage.SetNativeSize();
                                                             uImage.gameObject.SetActive(value != null);
                                                         }
                                                     });
        }

        /// <summary>
        /// The int value goes through L18N.T with the format, which defaults to the bare value
        /// placeholder.
        /// </summary>
        public static ObservableValueChange<int> EffectorForInt(this TMP_Text uiText, string format = "{0}") {
            return new ObservableValueChange<int>(
                                                  (value, oldValue) => {
                                                      if (uiText != null) {
                                                          uiText.text = L18N.T(format, value);
                                                      }
                                                  });
        }

        /// <summary>
        /// Same as the int version but for strings; it shares the name Effector with the image
        /// binding, so the overloads resolve by target type.
        /// </summary>
        public static ObservableValueChange<string> Effector(this TMP_Text uiText, string format = "{0}") {
            return new ObservableValueChange<string>(
                                                     (value, oldValue) => {
                                                         if (uiText != null) {
                                                             uiText.text = L18N.T(format, value);
                                                         }
                                                     });
        }

        /// <summary>
        /// Converts the value with ToRichText before formatting, so the text receives its rich-text
        /// form.
        /// </summary>
        public static ObservableValueChange<IToRichText> EffectorOfRichText(this TMP_Text uiText, string format = "{0}") {
            return new ObservableValueChange<IToRichText>(
                                                          (value, oldValue) => {
                                                              if (uiText != null) {
                                                                  uiText.text = L18N.T(format, value.ToRichText());
                                                              }
                                                          });
        }
    }
    
}
