/*
 * Goal that sets worker drones on strike by adding the "Striker" trait to every owner of an
 * object. A nightly pass rolls once per station object and strikes all owners of objects that have
 * a non-striking worker. It then sends one notification with the number of personas affected. By
 * day, availability depends on a random roll, targets are objects that still have a non-striking
 * worker owner, and ending the session strikes that object's owners for a shorter time.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Notification;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using Common.UX;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "BREAK_DRONE", menuName = "Persona/Goals/BreakDrone")]
    public class BreakDroneStationGoal : AbstractStationGoal
    {
        public override int Weight => 5000;

        public override bool CanUseBusyObjects => true;

        public override bool NoFee => true;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override void DoingAtNight(GamePersonaVisit visit)
        {
            base.DoingAtNight(visit);

            // Arrested or kicked-out personas still run the base night logic but trigger no
            // strikes.
            if (visit.IsArrested || visit.IsKickedOut) return;

            // The per-object chance is the visit's BreakDroneChance doubled, so the default 0.0167
            // gives 0.0334 per object. By day, the check in IsAvailableNowFor falls back to 0.2
            // instead.
            var chance = visit.GetDataFloat("BreakDroneChance", 0.0167f) * 2f;

            var striker = PersonaTrait.ByName("Striker");
            // If no trait named "Striker" is defined, the night pass stops here because the owner
            // test needs it.
            if (striker == null) return;

            var droneStrikers = new List<GamePersonaVisit>();

            Deps.SpaceStation.OnExists(instance =>
            {
                foreach (var obj in instance.AllObjects)
                {
                    var hasDrone = obj.Owners.Any(it => it.Race.Species.Data.IsWorker && !it.Nature.HasTrait(striker));
                    // The roll is made for every object, even those with no drone.
                    var chanceSuccess = GameRandom.Default.IsTrue(chance);

                    if (hasDrone && chanceSuccess)
                    {
                        foreach (var persona in obj.Owners)
                        {
                            // Every owner of the object is struck, not only the worker, for a
                            // random duration from Range(240, 480).
                            persona.Nature.AddTrait("Striker", persona, GameRandom.Default.Range(240, 480));

                            droneStrikers.Add(persona);
                        }
                    }
                }
            });

            // The count is of personas added, so an owner of two struck objects is counted twice.
            if (droneStrikers.Count > 0)
            {
                var notification = new GameNotification
                {
                    Message = L18N.T("gm.break.drone.strike.happens", droneStrikers.Count)
                };
                GM.Notify(notification);
            }
        }


        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            if (visit.IsArrested || visit.IsKickedOut) return false;

            var chance = visit.GetDataFloat("BreakDroneChance", 0.2f);

            var yes = GameRandom.Default.IsTrue(chance);

            if (!yes) return false;

            return base.IsAvailableNowFor(visit);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Any worker owner not yet striking makes the object a target, weighted by distance;
            // otherwise the base decision applies.
            if (objectInfo.Owners.Any(it => it.Race.Species.Data.IsWorker && !it.Nature.HasTrait("Striker")))
            {
                return GoalNeed.OfDistance(distance, 1);
            }

            return base.DeterminateNeed(visit, objectInfo, step, distance);
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            visit.Think(new GamePersonaVisitThink(null,
                RichTexts.Icon("matrix-has-you") + " " + L18N.T_RandomOfSerial("gm.visit.goal.break_drone.start", 1), 15));

            return base.StartSession(visit, blockInfo);
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
        {
            visit.Think(new GamePersonaVisitThink(null,
                RichTexts.Icon("matrix-has-you") + " " + L18N.T_RandomOfSerial("gm.visit.goal.break_drone.end", 1), 15));

            // The daytime strike uses Range(120, 240), shorter than the night pass.
            foreach (var persona in stationObjectInfo.Owners)
            {
                persona.Nature.AddTrait("Striker", persona, GameRandom.Default.Range(120, 240));
            }

            base.EndSession(visit, stationObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Durations run from 15 to 40, and 25 is listed three times out of eight entries.
            return GameRandom.Default.OneOf(15, 20, 25, 25, 25, 30, 30, 40);
        }
    }
}
