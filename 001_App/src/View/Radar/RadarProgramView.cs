/*
 * Shows the radar's current search cycle and lets the player pause, resume, start or pick the
 * result of that cycle. Awake builds one observable per displayed value, and each pairs a getter
 * over the radar or story services with the callback that draws that value. Render pulls them all
 * on Start, on enable and on every game "Tick" trigger. Update separately scrambles a loading text
 * each frame while a search runs. The button handlers act on the radar's current cycle, and Choose
 * passes a finished cycle to the signals window.
 */
using System;
using App.BehaviourX;
using App.Game;
using App.Game.Incident;
using App.Game.Radar;
using App.View.UX;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar {

  [UseInjectionOnlyInEditor]
  public class RadarProgramView : AbstractComponent {

    [Member("Cycle.Number")] [SerializeField]
    private TMP_Text uiCycleNumber;

    [Member("Cycle.Status")] [SerializeField]
    private TMP_Text uiCycleStatus;

    [Member("Cycle.Ready")] [SerializeField]
    private TMP_Text uiCycleReady;

    [Member("Searching")] [SerializeField] private RectTransform uiSearchingPane;

    [Member("Searching.Progress")] [SerializeField]
    private Slider uiSearchingProgress;

    [Member("Searching.Label")] [SerializeField]
    private TMP_Text uiSearchingLabel;

    [Member("Searching.PerHourLabel")] [SerializeField]
    private TMP_Text uiSearchingPerHourLabel;

    [Member("Loading")] [SerializeField] private TMP_Text uiLoading;

    [Member("PauseButton")] [SerializeField]
    private Button pauseButton;

    [Member("ResumeButton")] [SerializeField]
    private Button resumeButton;

    [Member("ChooseButton")] [SerializeField]
    private Button chooseButton;

    /// <summary>
    /// Seconds left until the loading text is scrambled again; Update counts it down by frame time
    /// and resets it after each redraw.
    /// </summary>
    private float                                  loadingRefreshInterval = 0.1f;
    private ObservableValue<int>                   cycleNumber;
    private ObservableValue<GameRadarCycleStatus?> cycleStatus;
    private ObservableValue<int>                   cycleReady;
    private ObservableValue<int>                   cycleCurrentIteration;
    private ObservableValue<int>                   cycleMaxIterations;

    private ObservableValueEnumerable<GameRadarCycle> doneCycles;

    /// <summary>
    /// These drive the visibility of the matching buttons and stay null when the button is not
    /// assigned, which is why Render updates them with the null-conditional operator.
    /// </summary>
    private ObservableValue<bool> obsAvailablePause;
    private ObservableValue<bool> obsAvailableResume;
    private ObservableValue<bool> obsAvailableChoose;

    private ObservableValue<int> obsPerHourIterationAmount;

    protected override void Awake() {
      base.Awake();

      if (pauseButton) {
        obsAvailablePause = ObservableValue<bool>.Create(
          effect: () => Deps.Radar.Apply(it => it.CurrentCycle?.Status == GameRadarCycleStatus.SEARCHING, false),
          onChange: Effectors.EffectorOfActive(pauseButton.gameObject)
        );
      }

      // Resume also serves as the start button, so it shows both for a paused cycle and when there
      // is no current cycle at all.
      if (resumeButton) {
        obsAvailableResume = ObservableValue<bool>.Create(
          effect: () => Deps.Radar.Apply(it => it.CurrentCycle?.Status == GameRadarCycleStatus.PAUSED || it.CurrentCycle == null,
            false),
          onChange: Effectors.EffectorOfActive(resumeButton.gameObject)
        );
      }

      if (chooseButton) {
        obsAvailableChoose = ObservableValue<bool>.Create(
          effect: () => Deps.Radar.Apply(it => it.CurrentCycle?.Status == GameRadarCycleStatus.SEARCHED, false),
          onChange: Effectors.EffectorOfActive(chooseButton.gameObject)
        );
      }

      // The maximum depends on the current cycle number, with 0 used when there is no cycle,
      // looked up in the story's initial radar settings.
      cycleMaxIterations = ObservableValue<int>.Create(
        effect: () => Deps.Story.Apply(it => it.Initial.Radar.GetIterationAmountOf(
          Deps.Radar.Apply(radar => radar.CurrentCycle?.Number ?? 0))
        ),
        onChange: RenderCycleMaxIterations
      );

      cycleCurrentIteration = ObservableValue<int>.Create(
        effect: () => Deps.Radar.Apply(radar => radar.IterationAmount),
        onChange: RenderCycleCurrentIteration
      );

      cycleNumber = ObservableValue<int>.Create(
        effect: () => Deps.Radar.Apply(it => it.CurrentCycle?.Number ?? 0),
        onChange: RenderCycleNumber
      );

      cycleStatus = ObservableValue<GameRadarCycleStatus?>.Create(
        effect: () => Deps.Radar.Apply(it => it.CurrentCycle?.Status),
        onChange: RenderCycleStatus
      );

      // Ready is a fraction scaled to a whole percent, so 0.456 becomes 45; with no cycle or no
      // radar the -1 fallback becomes -100, which RenderCycleReady shows as not searching.
      cycleReady = ObservableValue<int>.Create(
        effect: () => (int) (Deps.Radar.Apply(it => it.CurrentCycle?.Ready ?? -1f, -1f) * 100f),
        onChange: RenderCycleReady
      );

      obsPerHourIterationAmount = ObservableValue<int>.Create(
        effect: () => Deps.Radar.Get.GetHourIterationAmount(),
        onChange: RenderPerHourIterationAmount
      );
    }

    private void Start() {
      Render();

      // Subscribed in Start and removed in OnDestroy, so the trigger does not keep calling a
      // destroyed component.
      GameUniverse.Triggers.On("Tick", Tick);
    }

    private void OnDestroy() {
      GameUniverse.Triggers.Off("Tick", Tick);
    }

    private void Tick() {
      Render();
    }

    private void OnEnable() {
      Render();
    }

    private void Render() {
      // Inactive objects skip the pull; OnEnable renders again when they come back.
      if (gameObject.activeSelf) {
        doneCycles?.Update();

        cycleNumber?.Update();
        cycleStatus?.Update();
        cycleReady?.Update();

        // The maximum is updated before the current iteration because RenderCycleCurrentIteration
        // reads cycleMaxIterations.Value, which is then already fresh.
        cycleMaxIterations?.Update();
        cycleCurrentIteration?.Update();

        obsAvailablePause?.Update();
        obsAvailableResume?.Update();
        obsAvailableChoose?.Update();
      }
    }

    private void Update() {
      // Runs per frame rather than per Tick so the text animates while searching; it needs the
      // loading label and a positive hourly iteration amount.
      if (cycleStatus?.Value == GameRadarCycleStatus.SEARCHING && uiLoading) {
        var iterationAmount = Deps.Radar.Get.GetHourIterationAmount();
        if (iterationAmount > 0) {
          loadingRefreshInterval -= Time.deltaTime;
          if (loadingRefreshInterval <= 0f) {
            var x     = iterationAmount;
            var log   = 2;
            // exp is log base 2 of x, so value = 2 + (int)(x / 2^exp); for x = 8 that is 2 + 8 / 8
            // = 3 characters.
            var exp   = Mathf.Log(x) / Mathf.Log(log);
            var value = 2 + (int) (x / Mathf.Pow(log, exp));

            loadingRefreshInterval = 0.12f;
            var chars = "abcdef";
            // Longer strings also shorten the next interval and widen the alphabet, first with
            // digits and at 10 or more with further letters.
            if (value >= 5) {
              loadingRefreshInterval -= 0.35f;
              chars                  += "0123456789";
            }

            if (value >= 10) {
              loadingRefreshInterval -= 0.35f;
              chars                  += "qwrtyuiopshjklzxvnm";
            }

            uiLoading.text = GameFaker.RandomString(value, chars, Deps.Faker.Get.NewRandom);
          }
        }
      }
    }

    [OnAction("PauseButton")]
    private void Pause() {
      Deps.Radar.OnExists(instance => {
        // In any other state the click does nothing and shows no message.
        if (instance.CurrentCycle?.Status == GameRadarCycleStatus.SEARCHING) {
          instance.CurrentCycle.Pause();
          FocusMessage.Create().WithFlashingText("gm.radar.was.paused.msg".T()).AutoDone(2f).Show();
        }
      });
    }

    [OnAction("ResumeButton")]
    private void Resume() {
      Deps.Radar.OnExists(instance => {
        // A paused cycle resumes by setting its status directly, and a missing cycle starts a new
        // one; the started message is shown whichever branch runs, or if neither does.
        if (instance.CurrentCycle?.Status == GameRadarCycleStatus.PAUSED) {
          instance.CurrentCycle.Status = GameRadarCycleStatus.SEARCHING;
        } else if (instance.CurrentCycle == null) {
          instance.StartNewCycle();
        }

        FocusMessage.Create().WithFlashingText("gm.radar.was.started.msg".T()).AutoDone(2f).Show();
      });
    }

    [OnAction("ChooseButton")]
    private void Choose() {
      var currentCycle = Deps.Radar.Apply(it => it.CurrentCycle, null);
      // The cycle is passed as context to the "RadarCycleSignals" template; any other state
      // reports the action as not available.
      if (currentCycle != null && currentCycle.Status == GameRadarCycleStatus.SEARCHED) {
        Common.View.Windows.ShowByTemplate("RadarCycleSignals", currentCycle);
      } else {
        GameWindows.ShowFailedAction("Not available");
      }
    }

    /// <summary>
    /// The range is set before the value so the new value is clamped against the new maximum, not
    /// the old one; without a max observable the maximum falls back to 1.
    /// </summary>
    private void RenderCycleCurrentIteration(int value) {
      if (uiSearchingProgress) {
        uiSearchingProgress.minValue = 0;
        uiSearchingProgress.maxValue = cycleMaxIterations?.Value ?? 1;
        uiSearchingProgress.value    = value;
      }

      if (uiSearchingLabel) {
        uiSearchingLabel.text = "gm.radar.iter.done.what.label".T(
          value.Bolded(), (cycleMaxIterations?.Value ?? 1).Bolded()
        );
      }
    }

    /// <summary>
    /// Mirrors RenderCycleCurrentIteration for a changed maximum, using the current iteration's
    /// last value or 0.
    /// </summary>
    private void RenderCycleMaxIterations(int value) {
      if (uiSearchingProgress) {
        uiSearchingProgress.minValue = 0;
        uiSearchingProgress.maxValue = value;
        uiSearchingProgress.value    = cycleCurrentIteration?.Value ?? 0;
      }

      if (uiSearchingLabel) {
        uiSearchingLabel.text = "gm.radar.iter.done.what.label".T(
          (cycleCurrentIteration?.Value ?? 0).Bolded(), value.Bolded()
        );
      }
    }

    private void RenderPerHourIterationAmount(int value) {
      if (uiSearchingPerHourLabel) {
      }
    }

    private void RenderCycleNumber(int value) {
      if (uiCycleNumber) {
        // 0 is the number used for no cycle, shown as a dash.
        uiCycleNumber.text = value == 0 ? "-" : value.ToString();
      }
    }

    private void RenderCycleStatus(GameRadarCycleStatus? value) {
      if (uiCycleStatus) {
        if (value.HasValue) {
          // The enum name becomes a capitalised localisation key before translation, so SEARCHING
          // is looked up as "Searching".
          uiCycleStatus.text = $"{value.ToString().Substring(0, 1).ToUpper()}{value.ToString().Substring(1).ToLower()}".T();
        } else {
          uiCycleStatus.text = $"gm.radar.not.launched.label".T();
        }
      }

      if (uiSearchingPane) {
        // The progress pane shows only while a cycle is searching or paused; null and other
        // statuses hide it.
        uiSearchingPane.gameObject.SetActive(value == GameRadarCycleStatus.SEARCHING || value == GameRadarCycleStatus.PAUSED);
      }
    }

    private void RenderCycleReady(int value) {
      if (uiCycleReady) {
        // Any negative percentage means there is no ready value.
        uiCycleReady.text = value >= 0 ? $"({value}%)" : "(" + L18N.T("gm.radar.not.searching.label") + ")";
      }
    }

    /// <summary>
    /// Fills one list row for a resource spent on each iteration: plus and minus change the radar's
    /// per-iteration amount by one, and the title shows how many iterations the resource converts
    /// to, in red when the protagonist's resources fail the Has check for it.
    /// </summary>
    private void RenderUiEveryHourSpendResourceItem(ListViewItem item, Transform tr) {
      if (tr.TryFindDeepChild("Plus", out Button plusButton)) {
        // Clearing first keeps repeated renders of the same row from stacking click handlers.
        plusButton.onClick.RemoveAllListeners();
        if (item.Value is GameResource gameResource) {
          // The highlight code is built from the type name, so a type named Gold gives
          // "RadarSettingsGoldPlus".
          plusButton.gameObject.GetComponentOrCreate<Common.View.HighlightElement>().Code = $"RadarSettings{gameResource.Type.Name}Plus";
        }

        plusButton.onClick.AddListener(() => {
          // item.Value is read again at click time, so the handler uses whatever resource the row
          // holds then.
          if (item.Value is GameResource resource) {
            Deps.Radar.OnExists(instance => {
              instance.SpendEveryIterationResources.Inc(resource.Type, 1);
            });
          }
        });
      }

      if (tr.TryFindDeepChild("Value.Count", out TMP_Text uiCount)) {
        if (item.Value is GameResource gameResource) {
          uiCount.text = gameResource.ToRichText();
        }
      }

      if (tr.TryFindDeepChild("Title", out TMP_Text uiTitle)) {
        if (item.Value is GameResource resource) {
          var iterationAmount = Deps.Story.Apply(it => it.Initial.Radar.ConvertToIterationAmount(resource), 0);

          uiTitle.text = resource.Type.Title.Bolded() + " = " + "gm.radar.add.iter.every.hour.what.label".T(iterationAmount.ToString().Bolded());
          if (!Deps.Protagonist.Apply(instance => instance.Resources.Has(resource, 1), false)) {
            uiTitle.text = uiTitle.text.Colored(Color.red);
          }
        }
      }

      if (tr.TryFindDeepChild("Minus", out Button minusButton)) {
        minusButton.onClick.RemoveAllListeners();
        if (item.Value is GameResource gameResource) {
          minusButton.gameObject.GetComponentOrCreate<Common.View.HighlightElement>().Code = $"RadarSettings{gameResource.Type.Name}Minus";
        }

        minusButton.onClick.AddListener(() => {
          if (item.Value is GameResource resource) {
            Deps.Radar.OnExists(instance => {
              // Skipped when the row's resource value is 0 or below, so this button does not push
              // the amount under zero.
              if (resource.Value > 0) {
                instance.SpendEveryIterationResources.Inc(resource.Type, -1);
              }
            });
          }
        });
      }
    }

  }

}
