/*
 * Keeps four toggles, from pause to fastest, in step with the universe's time scale and lets the
 * player change it. Each update compares the universe's scale index and scale with the last seen
 * values and redraws on a change. This is skipped while the scale is locked. Rendering checks the
 * matching toggle without raising its event, so a redraw does not run the toggle listeners.
 */
using Common.Ext;
using Common.Unity.Views;
using Common.DI;
using App.Game;
using UnityEngine;
using UnityEngine.UI;
using App.GFX;

namespace App {
  public class UIGameTimeScale: MonoBehaviour {
    [SerializeField]
    private UnityEngine.UI.ToggleGroup toggleGroup;

    [SerializeField]
    private UnityEngine.UI.Toggle uiPauseButton;

    [SerializeField]
    private UnityEngine.UI.Toggle uiNormalButton;

    [SerializeField]
    private UnityEngine.UI.Toggle uiFasterButton;
    
    [SerializeField]
    private UnityEngine.UI.Toggle uiFastestButton;

    [SerializeField]
    private GameObject pausedObject;

    private ObservableValue<int> timeScaleIndex;
    private ObservableValue<float> timeScale;

    private void Start() {
      // A missing universe reads as index 0, the paused toggle, and a scale of 1.
      timeScaleIndex = ObservableValue<int>.Create(Deps.Universe.GetOrDefault?.TimeScaleIndex ?? 0, this.Render);

      // A change in scale alone also redraws, using the current index rather than the scale.
      timeScale = ObservableValue<float>.Create(
        getter: () => Deps.Universe.GetOrDefault?.TimeScale ?? 1f,
        (_) => Render(Deps.Universe.GetOrDefault?.TimeScaleIndex ?? 0)
      );

      BindOnValueChange(uiPauseButton, 0);
      BindOnValueChange(uiNormalButton, 1);
      BindOnValueChange(uiFasterButton, 2);
      BindOnValueChange(uiFastestButton, 3);
      Render(timeScaleIndex.Value);
    }

    private void Update() {
      // While the scale is locked, neither observed value is refreshed.
      if ((Deps.Universe.GetOrDefault?.IsTimeScaleLocked()).GetValueOrDefault(false)) {
        return;
      }
      timeScaleIndex?.Watch(Deps.Universe.GetOrDefault?.TimeScaleIndex ?? 0);
      timeScale?.Update();
    }

    private void Render(int index) {
      if (pausedObject) {
        pausedObject.SetActive(index == 0);
      }
      switch (index) {
        case 0:
          ChangeButton(uiPauseButton, true);
        break;
        case 1:
          ChangeButton(uiNormalButton, true);
        break;
        case 2:
          ChangeButton(uiFasterButton, true);
        break;
        case 3:
          ChangeButton(uiFastestButton, true);
        break;
      }
    }

    private void ChangeButton(Toggle toggle, bool value) {
      // All four toggles lose their recolor first, so only the chosen one ends up highlighted.
      foreach (var btn in new [] { uiPauseButton, uiNormalButton, uiFasterButton, uiFastestButton }) {
        btn.GetComponentsInChildren<SpriteRecolor>().ForEach(
          recolor => recolor.enabled = false
        );
      }
      toggle.SetIsOnWithoutNotify(value);
      toggle.GetComponentsInChildren<SpriteRecolor>().ForEach(
        recolor => recolor.enabled = value
      );
    }

    private void BindOnValueChange(UnityEngine.UI.Toggle toggle, int index) {
      if (toggle) {
        toggle.onValueChanged.AddListener(
          value => { 
            // Only a toggle turning on acts, and only in FREE mode. Index 0 calls Pause(false)
            // instead of setting the index.
            if (value) {
              if (Deps.Universe.GetOrDefault?.Mode == GameUniverseMode.FREE) {
                if (index == 0) {
                  Deps.Universe.GetOrDefault.Pause(false);
                } else {
                  Deps.Universe.GetOrDefault.TimeScaleIndex = index;
                } 
              }
            }
          }
        );
      }
    }
  }
}
