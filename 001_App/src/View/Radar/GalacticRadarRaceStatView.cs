/*
 * Renders one race entry in the radar's race list: an icon that is white once the race is opened
 * and black otherwise, plus a hidden-state text. Start builds an observable on the universe's
 * opened check for the item's race, and Update polls it. Render installs a tooltip that shows the
 * race's rich text or just its title depending on the same check.
 */
using JetBrains.Annotations;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class GalacticRadarRaceStatView : ListViewItemView
    {
        private ObservableValue<bool> obsIsOpened;

        [SerializeField, Member, UsedImplicitly]
        private Image icon;
        
        [SerializeField, Member("???"), UsedImplicitly]
        private TMP_Text iconHiddenText;

        [SerializeField, Autowired, UsedImplicitly]
        private Common.Tooltip tooltip;

        private void Start()
        {
            // Items whose Value is not an AlienRace get no observable; Update's null-conditional
            // then skips polling.
            if (Item?.Value is not App.DataTypes.AlienRace race)
            {
                return;
            }
            
            obsIsOpened = ObservableValue<bool>.Create(
                () => Deps.Universe.Apply(it => it.IsOpened(race)),
                RenderOpened
            );
        }
        
        public override void Render()
        {
            base.Render();

            if (Item?.Value is not App.DataTypes.AlienRace race)
            {
                return;
            }

            // The getter runs whenever the tooltip asks for text, so it follows the opened state
            // without waiting for RenderOpened.
            tooltip.TextGetter = () => Deps.Universe.Apply(it => it.IsOpened(race))
                ? race.ToRichText()
                : race.Title;
        }

        private void Update()
        {
            obsIsOpened?.Update();
        }
        
        private void RenderOpened(bool value)
        {
            // Both references are optional, so each is checked before use.
            if (icon)
            {
                icon.color = value ? Color.white : Color.black;
            }
            if (iconHiddenText)
            {
                // The hidden-state text is shown only while the race is not opened.
                iconHiddenText.gameObject.SetActive(!value);
            }
        }
    }
}
