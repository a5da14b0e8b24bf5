/*
 * Ends the game with a "not good news" TV broadcast when exactly one graded resource has sunk to
 * negativeLessValue or below and every other graded resource is zero or more. The incident grants
 * the not_good_news achievement and plays the FirstBarrierRestoredEnding movie at its start. It
 * clears the movie context's Busy flag at its end and runs under the GameOverFired implementation.
 */
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Context;
using Common;
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "NotGoodNewsIncidentMaker", menuName = "Game/IncidentMaker/NotGoodNewsIncidentMaker")]
    public class NotGoodNewsIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// These are the resources checked, set on the asset; a null or empty array disables the
        /// ending.
        /// </summary>
        [SerializeField] private StoryResource[] gradeResources;

        /// <summary>
        /// A resource at or below this threshold counts as negative.
        /// </summary>
        [SerializeField] private int negativeLessValue = -30;

        public override int AmountPer100Days { get; } = 20;

        public override IncidentMakerResult Make()
        {
            if (gradeResources is null || gradeResources.Length == 0)
            {
                return IncidentMakerResult.NotMade();
            }

            var negativeValueAmount = 0;
            var positiveValueAmount = 0;
            foreach (var resource in gradeResources)
            {
                // A resource the protagonist lacks counts as neither negative nor positive, so the
                // condition below then fails.
                if (Deps.Protagonist.Get.Resources.TryGet(resource, out var resourceValue))
                {
                    // Values strictly between the threshold and 0, such as -10 with the default of
                    // -30, count in neither tally.
                    if (resourceValue.Value <= negativeLessValue)
                    {
                        negativeValueAmount++;
                    }
                    else if (resourceValue.Value >= 0)
                    {
                        positiveValueAmount++;
                    }
                }
            }

            // With four resources at -35, 5, 0 and 12 the tallies are 1 and 3, so the ending
            // fires; changing 5 to -10 leaves 1 and 2, so it does not.
            if (negativeValueAmount == 1 && positiveValueAmount == gradeResources.Length - 1)
            {
                var incident = new GameIncident
                {
                    ShowType = GameIncidentShowType.TV_NEWS,
                    Title = L18N.T("gm.ending.not.good.news.title"),
                    Description = L18N.T("gm.ending.not.good.news.desc"),
                    NewsText = new[]
                    {
                        L18N.T("gm.ending.not.good.news.say.1"), "  ",
                        L18N.T("gm.ending.not.good.news.say.2"), "  ",
                        L18N.T("gm.ending.not.good.news.say.3"), "   ",
                        L18N.T("gm.ending.not.good.news.say.4"), L18N.T("gm.ending.not.good.news.say.5"), "      ",
                        L18N.T("gm.ending.not.good.news.say.6"), "  ",
                        L18N.T("gm.ending.not.good.news.say.7"), "   ",
                        L18N.T("gm.ending.not.good.news.say.8"), "  ",
                        L18N.T("gm.ending.not.good.news.say.9"), "    ",
                        L18N.T("gm.ending.not.good.news.say.10"), "   ",
                        L18N.T("gm.ending.not.good.news.say.11"), " ",
                        L18N.T("gm.ending.not.good.news.say.12"), "  ",
                        L18N.T("gm.ending.not.good.news.say.13"), "    ",
                        L18N.T("gm.ending.not.good.news.say.14"), "    "
                    },
                    EndContext = new GameContext
                    {
                        Movie = new GameContextMovie
                        {
                            Busy = false
                        }
                    },
                    BeginAction = new GameAction
                    {
                        Achievement = new GameActionAchievement
                        {
                            Name = "not_good_news"
                        },
                        Movie = new GameActionMovie
                        {
                            Name = "FirstBarrierRestoredEnding"
                        }
                    }
                };
                // The GameOverFired implementation is looked up by name and bound to this incident
                // before it is queued.
                incident.Impl = IncidentImpls.Create("GameOverFired", incident);

                Deps.Storyteller.GetOrDefault?.NewIncident(incident);

                return IncidentMakerResult.Made(-1f);
            }

            return IncidentMakerResult.NotMade();
        }
    }
}
