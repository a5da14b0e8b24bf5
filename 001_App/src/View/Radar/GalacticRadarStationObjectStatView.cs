/*
 * Shows one station object type as a row in a radar list: a main availability or production icon,
 * forbidden or allowed badges, a not-researched state pane, and a stat line with the number of
 * working instances and their summed iteration output. Start builds three observers over the
 * universe and the space station, and each observer's callback calls Render. Update polls them
 * every frame. Render recomputes everything from the item and the current game state, so repeated
 * calls are harmless.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class GalacticRadarStationObjectStatView : ListViewItemView
    {
        /// <summary>
        /// Availability is the main icon. Render shows at most one of the forbidden and allowed
        /// badge images.
        /// </summary>
        [SerializeField, Member("Availability")] private Image? availability;
        [SerializeField, Member("Availability.forbidden")] private Image? availabilityForbidden;
        [SerializeField, Member("Availability.allowed")] private Image? availabilityAllowed;
        [SerializeField, Member("StatPane.Text")] private TMP_Text? statText;
        [SerializeField, Member("StatPane")] private RectTransform? statPane;
        [SerializeField, Member("StatePane")] private RectTransform? statePane;
        [SerializeField, Member("StateTitlePane.Text")] private TMP_Text? stateTitleText;
        [SerializeField, Autowired] private Tooltip? tooltip;

        /// <summary>
        /// These stay null until Start finds a station object item, and the null-conditional calls
        /// in Update cover that case.
        /// </summary>
        private ObservableValue<bool>? obsIsOpened;
        private ObservableValue<int>? obsCount;
        private ObservableValue<int>? obsIterations;

        private void Update()
        {
            obsIsOpened?.Update();
            obsCount?.Update();
            obsIterations?.Update();
        }

        private void Start()
        {
            // Items that are not station objects get no observers, so they never re-render on game
            // state changes.
            if(Item?.Value is not StoryStationObject stationObject)
                return;

            obsIsOpened = ObservableValue<bool>.Create(
                () =>
                    Deps.Universe.Apply((GameUniverse it) => it.IsOpened(stationObject))
                , _ => Render()
            );

            // Counts instances of this type that are enabled and able to work, which is the same
            // filter Render uses for its count.
            obsCount = ObservableValue<int>.Create(
                () =>
                    Deps.SpaceStation.Apply((GameSpaceStation it) =>
                        it.AllObjects
                           .Where(obj => obj.Type == stationObject)
                           .Where(obj => !obj.Disabled)
                           .Where(obj => obj.IsAbleToWorking)
                           .Count()
                    )
                , _ => Render()
            );

            // Sums the iteration-resource effect over enabled instances without the able-to-work
            // filter that Render applies. Instances lacking the effect add 0.
            obsIterations = ObservableValue<int>.Create(
                () =>
                    Deps.SpaceStation.Apply((GameSpaceStation it) =>
                        it.AllObjects
                           .Where(obj => obj.Type == stationObject)
                           .Where(obj => !obj.Disabled)
                           .Sum(obj =>
                           {
                               var iterationResource = Deps.Radar.Get.IterationResource;

                               return obj.GetProductionEffects().TryGet(iterationResource, out var changedValue)
                                   ? changedValue.Value
                                   : 0
                               ;
                           })
                    )
                , _ => Render()
            );
        }

        public override void Render()
        {
            base.Render();

            if (Item?.Value is not StoryStationObject stationObject)
                return;

            var availabilitySpec = stationObject.AvailabilitySpec;
            var productionSpec = stationObject.ProductionSpec;
            var storageSpec = stationObject.StorageSpec;

            // isOpened is read once here and captured by the tooltip getter below, so the tooltip
            // reflects the state at this Render call, not at hover time.
            var isOpened = Deps.Universe.Apply(it => it.IsOpened(stationObject));

            // The icon shows when availability is enabled, when storage holds any resource, or
            // when production has effects and an icon. Because && binds tighter than ||, the icon
            // requirement applies only to the production clause.
            availability!.gameObject.SetActive(availabilitySpec.Enabled || storageSpec.Resources.Count > 0 || productionSpec.ResourceEffects.IsNotEmpty() && productionSpec.Icon is {});
            // Sprite priority is the availability icon, then the production icon when there are
            // effects, and otherwise none.
            availability!.sprite = availabilitySpec.Enabled
                ? availabilitySpec.Icon
                : productionSpec.ResourceEffects.IsNotEmpty()
                    ? productionSpec.Icon
                    : null
            ;
            // Falls back to the first stored resource's icon. For example, with availability
            // disabled, no production effects and two stored resources, the first resource's icon
            // is used. This also covers an enabled availability spec whose Icon is null.
            if (availability!.sprite is null && storageSpec.Resources.Count > 0)
            {
                availability!.sprite = storageSpec.Resources[0].ViewUiIcon;
            }
            
            availability!.SetNativeSize();

            // Both badges need an enabled spec with ShowingModificator set, and Forbidden picks
            // which one, so they never show together.
            availabilityForbidden!.gameObject.SetActive(
                availabilitySpec.Enabled && availabilitySpec.Forbidden && availabilitySpec.ShowingModificator
            );
            availabilityAllowed!.gameObject.SetActive(
                availabilitySpec.Enabled && !availabilitySpec.Forbidden && availabilitySpec.ShowingModificator
            );
            if (tooltip)
            {
                tooltip!.TextGetter = () =>
                {
                    // Types not yet opened get empty tooltip text.
                    return isOpened ? stationObject.ToRichText() : "";
                };
            }

            if (statePane)
            {
                // The not-researched pane is visible only while the type is closed, and its title
                // is set only in that case.
                statePane!.gameObject.SetActive(!isOpened);
                if (!isOpened && stateTitleText)
                {
                    stateTitleText!.text = L18N.T("tech.state.not.researched.title");
                }
            }
            
            if (statText)
            {
                // The stat pane is the counterpart of the state pane and is visible only once the
                // type is opened.
                statPane!.gameObject.SetActive(isOpened);
                
                var count = 0;
                var effects = new GameResources(){AutoFix = false};
                var iterationResource = Deps.Radar.Get.IterationResource;
                // Seeding the iteration resource with 0 keeps it in the collection even when no
                // instance contributes.
                effects.GetOrCreate(iterationResource).Set(0);
                
                // If this callback does not run, count and the iteration total both stay 0. For
                // example, three working instances with iteration effects of 2, none and 5 give a
                // count of 3 and a total of 7.
                Deps.SpaceStation.OnExists(it =>
                {
                    it.AllObjects
                       .Where(obj => obj.Type == stationObject)
                       .Where(obj => !obj.Disabled)
                       .Where(obj => obj.IsAbleToWorking)
                       .ForEach(info =>
                        {
                            count++;
                            if (info.GetProductionEffects().TryGet(iterationResource, out var changedValue))
                            {
                                effects.GetOrCreate(iterationResource).Inc(changedValue.Value);
                            }
                        })
                    ;
                });
                // The text has two lines: the bolded instance count, then the per-hour effects
                // rendered through RichTexts.Links.
                statText!.text = $"{L18N.T("game.pcs.what.label", RichTexts.Bolded(count))}"
                    + $"\n{L18N.T("game.per.hour.what.label", RichTexts.Links(effects))}"
                ;
            }
        }
    }
}
