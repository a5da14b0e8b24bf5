/*
 * Manual goal for a newly spawned persona, which BreedStationGoal starts with Goals.BORN aimed at
 * the parent's partner. The persona sits for 5, 7 or 10 time units. When the goal ends it shows a
 * thought with its race icon and "+1", then runs the base end logic.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.Unity;

namespace App.Game.Visit.Goal
{
    [UnityEngine.CreateAssetMenu(fileName = "BORN", menuName = "Persona/Goals/Born")]
    public class BornStationGoal : AbstractStationGoal
    {
        public override bool Manually => true;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.SEAT;

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            return GameRandom.Default.OneOf(5, 7, 10);
        }

        public override void End(GamePersonaVisit visit)
        {
            visit.Think(new GamePersonaVisitThink(visit.Race.Icon, "+1", 15));

            base.End(visit);
        }
    }
}
