/*
 * Scores home objects for sleep only through DeterminateNeedForSleep, while the ordinary
 * DeterminateNeed always returns NONE. Once the goal is chosen, CanChangeDecision returns false
 * for every target.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "SLEEP", menuName = "Persona/Goals/Sleep")]
    public class SleepStationObjectGoal : AbstractStationGoal
    {
        private readonly Inject<GameUniverse> universe;

        public override bool NoFee => true;

        public override bool CanChangeDecision(GamePersonaVisit visit, GamePersonaTarget currentTarget) => false;

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Чтобы не работала общая система назначения этой цели.
            return GoalNeed.NONE;
        }

        public override GoalNeed DeterminateNeedForSleep(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Qualifies only objects whose type resets need effects, that are able to work, and
            // that the visitor's nature counts as a home object.
            if (objectInfo.Type.SessionSpec.ResetNeedEffect && 
                objectInfo.IsAbleToWorking && visit.Nature.IsHomeObject(objectInfo.Type))
            {
                float rate = 1f;
                if (objectInfo.IsBusy)
                {
                    rate = 0.1f;
                }
                
                return new GoalNeed
                {
                    Weak = true,
                    Weight = (int) (100000 / Mathf.Max(Mathf.Pow(distance, 2), 1) * rate)
                };
            }
            return GoalNeed.NONE;
        }
    }
}
