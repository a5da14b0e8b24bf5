/*
 * Puts Application.version into the component's TMP_Text when it starts.
 */
using Common.Unity;
using Common.Unity.Attributes;
using TMPro;
using UnityEngine;

namespace Common.View {
  [
    RequireComponent(typeof(TMP_Text))
  ]
  public class AppVersionView : AbstractComponent {
    [Autowired]
    private TMP_Text uiText;

    void Start() {
      uiText.text = Application.version;
    }

  }
}
