/*
 * Displays the universe rating as its current and maximum values, with a tooltip giving the
 * rating's rich-text breakdown, and makes the attached button open the guestbook. Awake builds an
 * observable string that Update polls each frame. The label and tooltip are refreshed only when
 * the rendered text changes.
 */
using Common;
using Common.Unity;
using UnityEngine;
using UnityEngine.UI;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using App.Game;
using App.Game.Command;
using Common.DI;
using Common.View;
using Common.Unity.Views;
using TMPro;
using Common.Ext;

namespace App.View.Rating
{
    [UseInjectionOnlyInEditor]
    public class RatingView : AbstractComponent
    {
        [SerializeField, Member("Value")]
        private TMP_Text uiValue;

        [SerializeField, Autowired(AutowiredType.Editor)]
        private Tooltip tooltip;

        [SerializeField, Autowired(AutowiredType.Editor)]
        private Button uiButton;

        private ObservableValue<string> rating;
        private readonly Inject<GameUniverse> universe;
        private readonly Inject<GameUniverseMigrationFlow> migrationFlow;

        private void Start()
        {
            if (uiButton)
            {
                uiButton.onClick.SetSingleListener(() =>
                {
                    // The command may come back null, in which case the click does nothing.
                    GameCommands.GoToGuestbook()?.Invoke();
                });
            }
        }

        protected override void Awake()
        {
            base.Awake();

            rating = ObservableValue<string>.Create(() =>
            {
                // Produces text such as "3 / 10" from the rating's value and maximum.
                return string.Concat(
                    universe.Resolve(u => u.Rating.Value.ToString()),
                    " / ",
                    universe.Resolve(u => u.Rating.MaxValue.ToString())
                );
            }, (string value) =>
            {
                if (uiValue)
                {
                    uiValue.text = value;
                    // The tooltip getter is assigned only when both the injected universe and the
                    // tooltip are present.
                    if (universe && tooltip)
                    {
                        // The getter is evaluated when the tooltip needs text, so it reflects the
                        // rating at that moment rather than at assignment.
                        tooltip.TextGetter = () => Deps.Universe.Resolve(u => u.Rating.ToRichText());
                    }
                }
            });
        }

        private void Update()
        {
            rating?.Update();
        }
    }
}
