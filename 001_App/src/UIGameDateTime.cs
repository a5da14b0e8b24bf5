/*
 * Shows the universe's current game date in this object's text, formatted with the format string,
 * and redraws only when the date changes.
 */
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App {
  [RequireComponent(typeof(TMP_Text))]
  public class UIGameDateTime: AbstractComponent {
    [SerializeField]
    private string format = "dd/MM/yyyy HH:mm";

    [Autowired(AutowiredType.SELF)]
    private TMP_Text uiText;

    private readonly InjectHolder<App.Game.GameUniverse> universe = Deps.Universe;
    private ObservableValue<App.Game.GameDate> renderedDate;

    void Update() {
      // The first update with a universe records the date and draws it, and later updates redraw
      // only on a new value.
      if (universe && renderedDate == null) {
        renderedDate = new ObservableValue<App.Game.GameDate>(universe.Get.Now);
        Render(renderedDate.Value);
      } else {
        renderedDate?.IfNewValue(universe.Get.Now, Render);
      }
    }

    void Render(App.Game.GameDate date) {
      if (uiText) {
        uiText.text = date.ToString(format);
      }
    }
  }
}
