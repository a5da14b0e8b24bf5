/*
 * Ends the game with a bad-news ending once every resource in gradeResources has dropped to
 * gradeLessValue or below for the protagonist. Make checks that condition first and returns
 * NotMade if it fails. Otherwise it builds a TV-news incident whose begin action grants an
 * achievement and plays an ending movie, and whose end context sets the movie Busy flag to false.
 * It attaches a "GameOverFired" implementation, passes the incident to the storyteller and reports
 * Made(-1); the -1 passes through Made's Mathf.Min(1, x) clamp unchanged.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Context;
using Common;
using Common.DI;
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "BadNewsIncidentMaker", menuName = "Game/IncidentMaker/BadNewsIncidentMaker")]
    public class BadNewsIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// Inclusive upper bound. With the default -10, a resource at -10 qualifies and a resource
        /// at -9 blocks the ending.
        /// </summary>
        [SerializeField] private int gradeLessValue = -10;
        
        /// <summary>
        /// All of these resources must be at or below the threshold. A null or empty array makes
        /// Make always return NotMade.
        /// </summary>
        [SerializeField] private StoryResource[] gradeResources;


        public override IncidentMakerResult Make()
        {
            if (gradeResources == null || gradeResources.Length == 0)
            {
                return IncidentMakerResult.NotMade();
            }
            
            // All short-circuits on the first resource that fails. A resource the protagonist does
            // not hold counts as failing, because the lambda returns false when TryGet misses.
            if (!gradeResources.All(resource => Deps.Protagonist.Apply((it) =>
                {
                    if (it.Resources.TryGet(resource, out var gameResource))
                    {
                        // This is the same as Value <= gradeLessValue.
                        return !(gameResource.Value > gradeLessValue);
                    }

                    return false;
                }, false)))
            {
                return IncidentMakerResult.NotMade();
            }

            // The whitespace-only strings are array entries of their own between the localized
            // lines. Removing them changes the number and order of NewsText entries.
            var incident = new GameIncident()
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.ending.bad.news.title"),
                Description = L18N.T("gm.ending.bad.news.desc"),
                NewsText = new[]
                {
                    L18N.T("gm.ending.bad.news.say.1"),
                    "  ",
                    L18N.T("gm.ending.bad.news.say.2"),
                    "  ",
                    L18N.T("gm.ending.bad.news.say.3"),
                    "   ",
                    L18N.T("gm.ending.bad.news.say.4"),
                    L18N.T("gm.ending.bad.news.say.5"),
                    "      ",
                    L18N.T("gm.ending.bad.news.say.6"),
                    "    ",
                    L18N.T("gm.ending.bad.news.say.7"),
                    "   ",
                    L18N.T("gm.ending.bad.news.say.8"),
                    " ",
                    L18N.T("gm.ending.bad.news.say.9"),
                    "   ",
                    L18N.T("gm.ending.bad.news.say.10"),
                    "      ",
                    L18N.T("gm.ending.bad.news.say.11"),
                },
                EndContext = new GameContext
                {
                   Movie =  new GameContextMovie
                   {
                       Busy = false
                   }
                },
                BeginAction = new GameAction
                {
                    Achievement = new GameActionAchievement
                    {
                        Name = "bad_news"
                    },
                    Movie = new GameActionMovie
                    {
                        Name = "FirstEarthDestroyedEnding"
                    }
                }
            };
            
            // The incident object is passed into IncidentImpls.Create, so Impl can only be
            // assigned after the initializer has finished.
            incident.Impl = IncidentImpls.Create("GameOverFired", incident);
            
            // If no storyteller is available, the incident is silently dropped, but Make still
            // returns Made.
            Deps.Storyteller.GetOrDefault
                ?.NewIncident(incident);
            
            return IncidentMakerResult.Made(-1);
        }

        /// <summary>
        /// Overrides the base default of 5.
        /// </summary>
        public override int AmountPer100Days { get; } = 20;
    }
}
