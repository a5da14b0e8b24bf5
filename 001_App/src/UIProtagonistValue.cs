/*
 * Shows one of the protagonist's resources as a number and icon, with a tooltip. The tooltip holds
 * the resource's title and description, the visiting races whose traits give a positive review
 * effect to it, the matching level label and today's income and outcome of it. The number redraws
 * when the held value changes and, together with the tooltip, when the language version changes.
 * When a required element is set, icon and text show only while that element is opened and not
 * broken.
 */
using Common.Unity.Components;
using App.BehaviourX;
using Common.DI;
using Common.Unity;
using Common.Unity.Views;
using System;
using App.DataTypes.Story;
using Common.Unity.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Common;
using Common.Ext;
using Common.Types;
using Common.Unity.Attributes;
using Common.UX;
using static Common.UX.RichTexts;

namespace App {

  /// <summary>
  /// A labelled band of values. The tooltip picks the last entry in array order that the value
  /// reaches, which is the highest band when entries ascend by MinValue.
  /// </summary>
  [Serializable]
  public class UIProtagonistValueLevel {
    public int MinValue = -99999999;
    public Color Color;
    public string Text;
  }

  public class UIProtagonistValue: MonoBehaviour {
    private readonly InjectHolder<App.Game.GameProtagonist> protagonist = Deps.Protagonist;

    [SerializeField]
    private StoryResource valueResource;

    [SerializeField]
    private StoryElement requireElement;

    [SerializeField]
    private TextMeshProUGUI uiText;

    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private bool todayStats;

    [SerializeField]
    private bool reviewEffectRaces;

    [SerializeField]
    private bool colorsEnable;

    [SerializeField]
    private Color positiveColor;

    [SerializeField]
    private Color negativeColor;

    [SerializeField]
    private UIProtagonistValueLevel[] levels;

    /// <summary>
    /// Starts at int.MinValue and is compared with the resource's value in Update. Render sets it,
    /// and the tooltip's level lookup reads it.
    /// </summary>
    private int value = int.MinValue;

    protected Tooltip tooltip;

    private ObservableValue<bool> obsAvailable;
    private ObservableValue<ulong> obsLanguage;

    private void Awake() {
      if (!uiText) {
        uiText = GetComponentInChildren<TextMeshProUGUI>();
      }
      if (!uiIcon) {
        uiIcon = GetComponentInChildren<Image>();
      }
      this.tooltip = gameObject.GetComponentOrCreate<Tooltip>();

      var icon = Icon(valueResource.ViewUiIcon);
      // Kept as a function so each call reads the current races, level and today's stats.
      System.Func<string> textGetter = () => {
        var text = icon + " <b>" + valueResource.Title + "</b>\n" + valueResource.Description.WordWrapped(55);
        if (reviewEffectRaces) {
          // Keeps the visiting races that have any trait effect of kind POSITIVE_REVIEW_EFFECT
          // aimed at this resource.
          var races = Deps.Universe.Get.VisitRaces.FindAll((race) => {
            foreach (var trait in race.Species.Nature.Traits) {
              foreach (var effect in trait.Effects) {
                if (effect.EffectKind == DataTypes.Trait.PersonaTraitEffectKind.POSITIVE_REVIEW_EFFECT && effect.EffectResource == this.valueResource) {
                  return true;
                }
              }
            }
            return false;
          });
          var racesLine = races.Count == 0 ? Bolded(L18N.T("gm.review.effect.no.races.label")) : Links(races, "  ");
          text += "\n\n" + L18N.T("gm.review.effect.to.resource.races.label", racesLine); 
        }
        // Example: with MinValues -99999999, 0 and 100 and a value of 50, the reversed search
        // passes 100 and stops at 0.
        var levelValue = this.levels?.Reverse()?.FirstOrDefault(it => this.value >= it.MinValue);
        if (levelValue != null) {
          text += "\n" + Bolded(Colored(L18N.T(levelValue.Text), levelValue.Color));
        }
        if (todayStats) {
          var stats = this.protagonist.Get.TodayStats;
          var lastIncome = stats.Income;
          var lastOutcome = stats.Outcome;
          var newIncome = stats.Earned;
          // One blank line separates the stats from the text above, added only when at least one
          // of the three holds this resource.
          if (lastIncome.Has(valueResource) || lastOutcome.Has(valueResource) || newIncome.Has(valueResource)) {
            text += "\n";
          }
          if (lastIncome.Has(valueResource)) {
            text += "\n" + L18N.T("gm.today.stats.income.label", Link(lastIncome.Get(valueResource)));
          }
          if (lastOutcome.Has(valueResource)) {
            text += "\n" + L18N.T("gm.today.stats.outcome.label", Link(lastOutcome.Get(valueResource)));
          }
          if (newIncome.Has(valueResource)) {
            text += "\n" + Bolded(L18N.T("gm.today.stats.new.income.label", Link(newIncome.Get(valueResource))));
          }
        }
        return text;
      };
      tooltip.TextGetter = textGetter;
      // Runs on a language version change, and only while the protagonist holds this resource. It
      // redraws the number when the resource is non-null and always refreshes the tooltip text.
      this.obsLanguage = L18N.VersionEffector(_ => {
        if (this.valueResource && protagonist.Exists && protagonist.Get.Resources.Has(valueResource)) {
          var locTestRes = this.protagonist.Get.Resources.Get(valueResource);
          if (locTestRes != null) {
            Render(locTestRes);
          }
          this.tooltip.Text = textGetter();
        }
      });
    }

    protected virtual void Start() {
      if (uiIcon) {
        uiIcon.sprite = valueResource.ViewUiIcon;
        uiIcon.SetNativeSize();
      }
      if (requireElement) {
        // Evaluated through the universe, so the visibility follows the required element's opened
        // and broken state.
        obsAvailable = ObservableValue<bool>.Create(() => 
          Deps.Universe.Apply<bool>(it => it.IsOpenedElement(this.requireElement) && !it.IsBrokenElement(this.requireElement)), 
          (b) => { 
            if (uiIcon) {
              uiIcon.gameObject.SetActive(b);
            }
            if (uiText) {
              uiText.gameObject.SetActive(b);
            }
          });
      }
    }

    protected virtual void Render(GameResource resource) {
      value = resource.Value;
      // The resource's text format is localized with the value as its argument. When colors are
      // enabled, zero counts as positive.
      uiText.text = L18N.T(valueResource.ViewTextFormat, value);
      if (colorsEnable) {
        uiText.color = value >= 0 ? positiveColor : negativeColor;
      }
    }

    void Update() {
      obsLanguage?.Update();
      this.obsAvailable?.Update();
      // Redraws only when the held value differs from the last rendered one.
      if (protagonist && uiText && this.valueResource && protagonist.Get.Resources.Has(valueResource)) {
        var resource = protagonist.Get.Resources.Get(valueResource);
        if (value != resource.Value) {
          Render(resource);
        }
      }
    }
  }
}
