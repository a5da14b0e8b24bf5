/*
 * Worker drones use this visit controller, which takes targets only from a goal's own
 * DeterminateTarget and never scans blocks; it also gives no home target. A drone's navigation
 * range is stored as one of three persona traits. SetDroneBehaviour swaps those traits,
 * GetDroneBehaviour reads them back, GetDroneBehaviourRichText turns the result into localized UI
 * text, and IsCanBeServiced tests a block against a home block for a given range. The trait
 * objects are looked up by name on first use and cached in static fields, which ReloadDomain
 * clears at subsystem registration so a new play session looks them up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using static App.Game.GameSpaceStation;
using UnityEngine;


namespace App.Game.AI
{
    public class WorkerStationVisitController : AbstractStationVisitController
    {
        /// <summary>
        /// ALL_STATION means no range limit and is what a drone without any navigation trait
        /// reports; the other three values narrow service relative to the home block.
        /// </summary>
        public enum NavigationBehavior
        {
            ALL_STATION,
            HOME_FLOOR,
            HOME_NEAR_BLOCKS,
            HOME_BLOCK
        }
        private static PersonaTrait _droneFloorNavigated;
        /// <summary>
        /// The cached field is tested through PersonaTrait's conversion to bool, so ByName runs
        /// again whenever that test fails, including after an earlier lookup returned nothing. The
        /// same pattern backs the two properties below.
        /// </summary>
        private static PersonaTrait DroneFloorNavigated => _droneFloorNavigated ?
            _droneFloorNavigated : (_droneFloorNavigated = PersonaTrait.ByName("DroneFloorNavigated"));
        
        private static PersonaTrait _droneNearBlocksNavigated;
        private static PersonaTrait DroneNearBlocksNavigated => _droneNearBlocksNavigated ?
            _droneNearBlocksNavigated : (_droneNearBlocksNavigated = PersonaTrait.ByName("DroneNearBlocksNavigated"));
        
        private static PersonaTrait _droneBlockNavigated;
        private static PersonaTrait DroneBlockNavigated => _droneBlockNavigated ?
            _droneBlockNavigated : (_droneBlockNavigated = PersonaTrait.ByName("DroneBlockNavigated"));

        protected override bool holdTargetOnWait => true;

        /// <summary>
        /// Runs before the first scene loads. Without it, the static caches could keep trait
        /// references from an earlier play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            _droneBlockNavigated = null;
            _droneNearBlocksNavigated = null;
            _droneFloorNavigated = null;
        }
        
        private readonly List<GamePersonaTarget> findNewTargets = new(100);

        public WorkerStationVisitController(GamePersonaVisit visit) : base(visit)
        {
        }

        /// <summary>
        /// All three traits are removed first so that at most one remains. ALL_STATION adds none,
        /// and GetDroneBehaviour reads that back as ALL_STATION.
        /// </summary>
        public static void SetDroneBehaviour(GamePersonaVisit visit, NavigationBehavior behavior)
        {
            visit.Nature.RemoveTrait(DroneFloorNavigated);
            visit.Nature.RemoveTrait(DroneNearBlocksNavigated);
            visit.Nature.RemoveTrait(DroneBlockNavigated);
            switch (behavior)
            {
                case NavigationBehavior.HOME_FLOOR:
                    visit.Nature.AddTrait(DroneFloorNavigated, visit);
                    break;
                case NavigationBehavior.HOME_NEAR_BLOCKS:
                    visit.Nature.AddTrait(DroneNearBlocksNavigated, visit);
                    break;
                case NavigationBehavior.HOME_BLOCK:
                    visit.Nature.AddTrait(DroneBlockNavigated, visit);
                    break;
            }
        }

        /// <summary>
        /// A null visit, or one without any of the three traits, yields ALL_STATION. If several
        /// were somehow present, the first one in Traits order wins.
        /// </summary>
        public static NavigationBehavior GetDroneBehaviour(GamePersonaVisit visit)
        {
            if (visit == null) return NavigationBehavior.ALL_STATION;
            var homeFloor = DroneFloorNavigated;
            var homeNearBlocks = DroneNearBlocksNavigated;
            var homeBlock = DroneBlockNavigated;
            foreach (var trait in visit.Nature.Traits)
            {
                if (trait == homeFloor)
                    return NavigationBehavior.HOME_FLOOR;
                if (trait == homeNearBlocks)
                    return NavigationBehavior.HOME_NEAR_BLOCKS;
                if (trait == homeBlock)
                    return NavigationBehavior.HOME_BLOCK;
            }

            return NavigationBehavior.ALL_STATION;
        }

        /// <summary>
        /// Returns null for non-workers. The localization keys come from the lowercased enum name:
        /// HOME_NEAR_BLOCKS looks up "game.navigation.behaviour.home_near_blocks" for the name and
        /// the same key plus ".desc" for the light-gray description, which is wrapped with
        /// WordWrapped(55).
        /// </summary>
        public static string GetDroneBehaviourRichText(GamePersonaVisit visit)
        {
            if (!visit.IsWorker) return null;
            var behaviour = GetDroneBehaviour(visit);
            var name = L18N.T("game.navigation.behaviour." +
                              behaviour.ToString().ToLower());
            var groupName = L18N.T("game.visit.navigation.behaviour");
            var content = L18N.T("game.navigation.behaviour." +
                                 behaviour.ToString().ToLower() + ".desc");
            var text = new RichTextBuilder();
            text.Append(groupName + ": " + RichTexts.Bolded(RichTexts.Colored(name, Color.cyan)));
            text.AppendLine().Append(RichTexts.Colored(content.WordWrapped(55), Colors.LightGray));
            return text.ToString();
        }

        /// <summary>
        /// Without a home block, every block can be serviced. Each case label falls through to
        /// return false only when its when-clause holds. Example: for HOME_NEAR_BLOCKS with home H,
        /// only H, H.LeftBlock and H.RightBlock pass. HOME_FLOOR compares Floor only, and
        /// ALL_STATION never fails.
        /// </summary>
        public static bool IsCanBeServiced(StationBlockInfo homeBlock, StationBlockInfo blockInfo, NavigationBehavior behavior)
        {
            if (homeBlock != null)
            {
                switch (behavior)
                {
                    case NavigationBehavior.HOME_BLOCK when homeBlock != blockInfo:
                    case NavigationBehavior.HOME_FLOOR when homeBlock.Floor != blockInfo.Floor:
                    case NavigationBehavior.HOME_NEAR_BLOCKS when
                        homeBlock != blockInfo && homeBlock.LeftBlock != blockInfo && homeBlock.RightBlock != blockInfo:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Workers never get a home target from this controller.
        /// </summary>
        protected override GamePersonaTarget FindHomeTarget()
        {
            return null;
        }

        /// <summary>
        /// Gives a target only when the persona's nature has the EXIT_TO_DESTROY goal. The target
        /// is the station's exit block with need GoalNeed.ONE; otherwise the result is null.
        /// </summary>
        protected GamePersonaTarget FindExitToDestroy()
        {
            if (visit.Nature.HasGoal(Goals.EXIT_TO_DESTROY))
            {
                return new GamePersonaTarget(Deps.SpaceStation.Get.ExitBlock, GoalNeed.ONE, Goals.EXIT_TO_DESTROY);
            }

            return null;
        }

        /// <summary>
        /// Returns the first object, in the order FindNearBlockItemsFor yields blocks and then each
        /// block's Objects, for which IdleGoal reports a positive weight. It returns null when
        /// there is no IdleGoal, when that goal is disabled, or when nothing qualifies.
        /// </summary>
        protected virtual StationObjectInfo FindIdleObjectNewDestroying()
        {
            if (IdleGoal == null) return null;
            if (!visit.Nature.IsGoalEnabled(IdleGoal)) return null;
            foreach (var (blockInfo, step, diff) in visit.StationBlock.FindNearBlockItemsFor(visit))
            {
                foreach (var stationObject in blockInfo.Objects)
                {
                    if (IdleGoal.DeterminateNeed(visit, stationObject, step, diff).Weight > 0)
                    {
                        return stationObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The result holds at most one target: the DeterminateTarget of the first enabled auto
        /// goal that is available now and returns non-null. Otherwise it is empty, with no idle
        /// fallback.
        /// </summary>
        protected override IEnumerable<GamePersonaTarget> FindNewTargets()
        {
            foreach (AbstractStationGoal goal in visit.Nature.EnabledAutoGoals)
            {
                if (!goal.IsAvailableNowFor(visit)) continue;
                GamePersonaTarget goalSpecifiedTarget = goal.DeterminateTarget(visit);
                if (goalSpecifiedTarget != null)
                {
                    return Enumerable.Empty<GamePersonaTarget>().Append(goalSpecifiedTarget);
                }
            }

            return Enumerable.Empty<GamePersonaTarget>();
        }
    }
}
