/*
 * Simulates a solar flare that damages battery producers on the space station. A universe value
 * keyed by the class name sets a cooldown, and it is refreshed only once at least one producer
 * exists. A rolled strength, announced on TV news, scales each producer's chance of breaking,
 * which resets its Strength and Battery to their minimums. It also scales the chance of the
 * producer catching fire through the Burn action. The storyteller then reports the totals, and the
 * score rises with strength and with any fire.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using Common.Ext;
using Common.Types;
using Common.UX;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "SolarFlareIncidentMaker", menuName = "Game/IncidentMaker/SolarFlareIncidentMaker")]
    public class SolarFlareIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.2F, max = 0.7F };
        public override int AmountPer100Days => 5;

        public override IncidentMakerResult Make()
        {
            // The 2879-minute cooldown is one minute short of two days.
            if (Deps.Universe.Get.HasValue(nameof(SolarFlareIncidentMaker)) &&
                !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes(nameof(SolarFlareIncidentMaker), 2879))
                return IncidentMakerResult.NotMade();

            var batteryResource = StoryResource.ByName("Battery");
            var strengthResource = StoryResource.ByName("Strength");

            if (Deps.SpaceStation.GetOrDefault?.AllObjects.Count(info => info.IsProducerFor(batteryResource)) == 0)
                return IncidentMakerResult.NotMade();

            // The value is written only after the producer check, so a flare that could not happen
            // does not restart the cooldown.
            Deps.Universe.Get.SetValue(nameof(SolarFlareIncidentMaker), "1");

            var strengthModif = Common.GameDice<int>.Of(2, 2, 3, 3, 4, 3, 5, 1).Roll();
            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = "gm.incident.solar.flare.title".T(),
                Description = "gm.incident.solar.flare.description".T(strengthModif.Bolded()),
                NewsText = new string[] {
                    "gm.incident.solar.flare.news".T_RandomOfSerial(),
                    "gm.incident.solar.flare.what.news".T_RandomOfSerial(strengthModif.Bolded()),
                    "gm.incident.solar.flare.effect.news".T_RandomOfSerial(),
                }
            }, false);

            // The odds are per producer: strength 2 gives a 0.30 break chance and a 0.15 fire
            // chance, while strength 5 gives 0.75 and 0.375.
            var fireChance = 0.075F * strengthModif;
            var brokeChance = 0.15F * strengthModif;
            var brokeCount = 0;
            var burnCount = 0;

            Deps.SpaceStation.GetOrDefault?
                .AllObjects
                .Where(info => info.IsProducerFor(batteryResource))
                .ForEach(info => {
                    if (Common.GameRandom.Default.IsTrue(brokeChance)) {
                        brokeCount++;
                        info.Resources.Get(strengthResource).Set(strengthResource.Min);
                        info.Resources.Get(batteryResource).Set(batteryResource.Min);
                    }

                    if (Common.GameRandom.Default.IsTrue(fireChance)) {
                        info.DoAction("Burn");
                        burnCount++;
                    }
                });

            // This guarantees at least one broken producer, and the earlier check ensures there is
            // one to pick.
            if (brokeCount == 0)
                Deps.SpaceStation.GetOrDefault?
                    .AllObjects
                    .Where(info => info.IsProducerFor(batteryResource))
                    .Randomized()
                    .Take(1)
                    .ForEach(info => {
                        brokeCount++;
                        info.Resources.Get(strengthResource).Set(strengthResource.Min);
                        info.Resources.Get(batteryResource).Set(batteryResource.Min);
                    });

            // Only a strength above 4 forces a fire when the random pass set none.
            if (strengthModif > 4 && burnCount == 0)
                Deps.SpaceStation.GetOrDefault?
                    .AllObjects
                    .Where(info => info.IsProducerFor(batteryResource))
                    .Randomized()
                    .Take(1)
                    .ForEach(info => {
                        info.DoAction("Burn");
                        burnCount++;
                    });

            // The fire variant of the message is used only when something burned. By this point
            // brokeCount is at least 1.
            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = burnCount > 0
                        ? "gm.incident.solar.flare.burn.tell".T(
                            RichTexts.Icon("battery-aa") + " " + RichTexts.Bolded(brokeCount),
                            RichTexts.Icon("fire-flame") + " " + RichTexts.Bolded(burnCount)
                        )
                        : "gm.incident.solar.flare.tell".T(
                            RichTexts.Icon("battery-aa") + " " + RichTexts.Bolded(brokeCount)
                        )
            }, false);

            // For example, strength 3 with a fire scores 0.3 + 0.2 = 0.5, and strength 2 without
            // fire scores 0.2.
            return IncidentMakerResult.Made(strengthModif * 0.1F + (burnCount > 0 ? 0.2F : 0));
        }
    }
}
