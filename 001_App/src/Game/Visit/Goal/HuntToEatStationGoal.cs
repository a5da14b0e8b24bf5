/*
 * Goal in which a persona picks the nearest bio-like visitor standing in the hall of its own
 * block, freezes that victim for the session and sends it out when the session ends. Target
 * selection skips lift blocks and falls back to the base search when no victim is found. The goal
 * stays relevant only while the victim remains in the hall of the persona's current block.
 */
using App.Game.Visit.Support;
using Common.DI;
using Common.Unity;
using App.DataTypes.Story.StationObject;
using App.BehaviourX;
using Common;
using App.DataTypes.Story;
using System.Linq;
using Common.Types;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/HuntToEat", fileName = "HUNT_TO_EAT")]
    public class HuntToEatStationGoal : AbstractStationGoal
    {
        public override int Weight => 32767;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            var blockInfo = visit.StationBlock;
            if (blockInfo != null)
            {
                if (blockInfo.Type.Kind != StoryStationBlockKind.LIFT)
                {
                    // Candidates must be in the hall, be visitors and have a LIKE_BIO guest type.
                    // They are ordered by distance, so the closest one is chosen.
                    var targetVisit = blockInfo
                        .FindVisits()
                        .Where(it => it.StationPlaceWhere == GameStationPlaceWhere.HALL)
                        .Where((it) => it.IsVisitor)
                        .Where((it) => it.Race.IsGuestType(StoryEvent.GuestType.LIKE_BIO))
                        .OrderBy((it) => it.DistanceTo(visit))
                        .FirstOrDefault();
                    if (targetVisit != null)
                    {
                        return new GamePersonaTarget(targetVisit, this);
                    }
                }
            }
            return base.DeterminateTarget(visit);
        }

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            if (visit.CurrentTarget?.Visit?.StationPlaceWhere != GameStationPlaceWhere.HALL)
            {
                return false;
            }
            if (visit.CurrentTarget?.Visit?.StationBlock != visit.StationBlock)
            {
                return false;
            }
            return base.IsRelevant(visit);
        }

        protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit)
        {
            // The victim's own session is ended first. The Freeze flag is then added with |=, so
            // its other flags are kept.
            targetVisit.EndSession(true, true);
            targetVisit.Flags |= GamePersonaFlags.Freeze;
            return base.StartSession(visit, targetVisit);
        }

        public override void End(GamePersonaVisit visit)
        {
            // CurrentTarget.Visit must still be set here. The victim is sent out before base
            // cleanup runs.
            visit.CurrentTarget.Visit.ToOut(false);
            base.End(visit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            // Session length is one of 7, 10 or 13, chosen at random on each call.
            return GameRandom.Default.OneOf(7, 10, 13);
        }
    }
}
