/*
 * Drives a guest visitor's automatic behaviour on the station, building on the base visit
 * controller. Each call of DoAdditionalAction may end the visit for lost patience, end a sleeping
 * session, and drop litter that costs rating; changes to the world are posted through
 * Dispatcher.InvokeAsync. FindNewTargets ranks candidate targets goal by goal, preferring strong
 * needs over weak ones. When nothing usable is found it falls back to waiting at a busy object, to
 * a nearby seat from FindWaitingTargetFor, or to idle walking. Two reusable lists and two flags
 * carry state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.AI
{
    public class GuestStationVisitController : AbstractStationVisitController
    {
        protected readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        
        /// <summary>
        /// Shared result buffer for FindNewTargets; a nested call made while it is in use gets a
        /// fresh list instead, tracked by findNewTargetsUsed.
        /// </summary>
        private readonly List<GamePersonaTarget> findNewTargets = new List<GamePersonaTarget>(100);
        /// <summary>
        /// Scratch list that FindNewTargets clears and refills through ExtractFoundObjectsFor for
        /// each nearby block.
        /// </summary>
        private readonly List<StationObjectInfo> cacheObjects = new List<StationObjectInfo>();
        /// <summary>
        /// Set while DoAdditionalAction runs so that a nested call returns at once; it is cleared
        /// in that method's finally block.
        /// </summary>
        private bool doAdditionalAction;
        private bool findNewTargetsUsed;

        public GuestStationVisitController(GamePersonaVisit visit) : base(visit) {
        }

        /// <summary>
        /// Litter happens only in a COMMON block, only when the visitor holds the story's garbage
        /// resource above 0.8 of its scale per GetValueFactor, and only when a Range(0, 100) roll
        /// is at most 15. The litter is a random view object of that resource whose name contains
        /// "Trash".
        /// </summary>
        protected virtual void GarbageGenerate()
        {
            if (!universe) return;
            if (visit.StationPlaceWhere != GameStationPlaceWhere.BLOCK) return;
            if (visit.StationBlock?.Type.Kind != StoryStationBlockKind.COMMON) return;
            if (!visit.Resources.TryGet(universe.Get.Story.GarbageResource, out var desGarbageResource)) return;
            if (visit.Resources.GetValueFactor(desGarbageResource) <= 0.8f) return;
            if (GameRandom.Default.Range(0, 100) > 15) return;
            var garbage =
                GameRandom.Default.OneOfEnumerable(desGarbageResource.Type.ViewStationObjects.Where(stationObject => stationObject.Name.Contains("Trash")));
            if (garbage == null) return;
            if (garbage.Resources.TryGet(desGarbageResource.Type, out var objectGarbageResource))
            {
                visit.Think(new GamePersonaVisitThink(objectGarbageResource.GetLinkIcon(), "Oops", 15));
                // When the chosen object carries the garbage resource, the visitor shows an "Oops"
                // thought and its own garbage drops by that object's amount.
                desGarbageResource.Dec(objectGarbageResource.Value, visit.Resources);
            }

            // The spawn is queued on the dispatcher and places the object at the visitor's mini
            // view, shifted by up to 0.35 sideways and 0.15 to 0.2 up, flagged with
            // RequireDestroy, with a "NoTrashBin" rating recorded. This runs even when the object
            // had no garbage amount to subtract.
            Dispatcher.InvokeAsync(() =>
            {
                visit.StationBlock.AddFreeObject(garbage,
                        visit.Result.MiniView.Transform.position + new Vector3(GameRandom.Default.Range(-0.35f, 0.35f), GameRandom.Default.Range(0.15f, 0.2f)),
                        visit.StationPlaceWhere)
                    .RequireDestroy();
                universe.Get.Rating.SpawnByReasonAndAdd(visit, "NoTrashBin");
            });
        }

        /// <summary>
        /// True when patience sits within 1 of its minimum, for example min 0 and value 1. False
        /// when the story has no patience resource or the visitor lacks it.
        /// </summary>
        private bool IsPatienceOver()
        {
            var desPatienceResource = Deps.Story.Get.PatienceResource;
            if (!desPatienceResource || !visit.Resources.TryGet(desPatienceResource, out var patienceResource)) return false;
            return patienceResource.Value <= patienceResource.Type.Min + 1;
        }

        protected override void DoAdditionalAction()
        {
            if (doAdditionalAction) return;
            try
            {
                Execution.RunSafe(() =>
                {
                    doAdditionalAction = true;
                    // The visit ends for lost patience on only a 5% chance per call. The end is
                    // deferred to the dispatcher, so visit.IsOver can still be false on the calls
                    // that follow.
                    if (IsPatienceOver() && !visit.IsOver && GameRandom.Default.IsTrue(0.05f))
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            visit.ToOver(GameVisitOverReason.PATIENCE_OVER);
                        });
                    }

                    // While the universe needs sleep, a visitor that must leave and is already
                    // sleeping has its session ended here.
                    if (universe.Try(out var desUniverse) && desUniverse.IsNeedToSleep && visit.IsVisitMustToOut() && visit.IsSleeping())
                    {
                        visit.EndSession(false, true);
                    }

                    GarbageGenerate();
                });
            }
            finally
            {
                // Cleared even if the body throws, so a failure does not block every later call.
                doAdditionalAction = false;
            }
        }

#pragma warning disable CS8632

        /// <summary>
        /// Looks for seats to wait on near the busy or broken objects in targets. The candidate
        /// blocks are each target's block plus its left and right neighbours, counting only those
        /// the visitor can access.
        /// </summary>
        private List<GamePersonaTarget> FindWaitingTargetFor(ICollection<GamePersonaTarget> targets)
#pragma warning restore CS8632
        {
            var avaibleBlocks = new HashSet<StationBlockInfo>();
            foreach (var gpt in targets)
            {
                if (gpt.Block.IsAccessibleFor(visit)) avaibleBlocks.Add(gpt.Block);
                if (gpt.Block.LeftBlock?.IsAccessibleFor(visit) ?? false) avaibleBlocks.Add(gpt.Block.LeftBlock);
                if (gpt.Block.RightBlock?.IsAccessibleFor(visit) ?? false) avaibleBlocks.Add(gpt.Block.RightBlock);
            }

            // If the visitor is already heading to a WAIT_SEAT that is still free, accessible,
            // inside a candidate block and has a waiting effect, only that seat is returned, which
            // keeps the visitor from switching seats.
            if (visit.CurrentTarget?.Object != null)
            {
                if (visit.CurrentTarget?.Goal == Goals.WAIT_SEAT)
                {
                    var currentGoalObject = visit.CurrentTarget?.Object;
                    if (!currentGoalObject.IsBusy && currentGoalObject.IsAccessibleFor(visit) && avaibleBlocks.Contains(currentGoalObject.Block) &&
                        currentGoalObject.Type.SessionSpec.WaitingEffect)
                    {
                        var resTargets = new List<GamePersonaTarget>();
                        resTargets.Add(new GamePersonaTarget(currentGoalObject, Goals.WAIT_SEAT, GoalNeed.ONE));
                        return resTargets;
                    }
                }
            }

            var findWaitingTargets = new List<GamePersonaTarget>();
            foreach (var block in avaibleBlocks)
            {
                if (block == null) continue;
                // Any block that holds a SEAT_NEAR object is skipped entirely.
                if (block.Objects.Any(info => info.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR)) continue;
                if (!block.IsAccessibleFor(visit)) continue;
                foreach (var objectInfo in block.Objects
                             .Where(it => it.Type.SessionSpec.WaitingEffect)
                             .Where(it => it.IsAccessibleFor(visit))
                             .Where(it => !it.IsBusy && !it.IsBroken))
                {
                    // The weight is 1, plus 100 for each target in that block, plus 10000 for the
                    // visitor's own block. For example, the current block with two targets gives 1
                    // + 200 + 10000 = 10201, while a neighbour with no targets gives 1.
                    var priority = 1;
                    priority += targets.Count(target => target.Block == block) * 100;
                    if (visit.StationBlock == block)
                        priority += 10000;
                    findWaitingTargets.Add(new GamePersonaTarget(objectInfo, Goals.WAIT_SEAT, new GoalNeed {Weight = priority}));
                }
            }

            return findWaitingTargets;
        }

        /// <summary>
        /// Returns the first non-busy nearby object whose sleep need is nonzero for an available
        /// auto goal, after the goal's override and an enabled-goal check. Goal order, then
        /// near-block order, decides which object wins. The need only acts as a filter and is not
        /// stored in the target. With no current block or no match, the base search is used.
        /// </summary>
        protected override GamePersonaTarget FindGotoSleepTarget()
        {
            if (visit.StationBlock == null) return base.FindGotoSleepTarget();
            foreach (var goal in visit.Nature.EnabledAutoGoals)
            {
                if (!goal.IsAvailableNowFor(visit)) continue;

                foreach (var (station, xQ, yC) in visit.StationBlock.FindNearBlockItemsFor(visit))
                {
                    foreach (var objectInfo in station.FindObjectsFor(visit).Where(objectInfo => !objectInfo.IsBusy))
                    {
                        var need = goal.DeterminateNeedForSleep(visit, objectInfo, xQ, yC);
                        if (need.Weight == 0) continue;
                        var gTarget = new GamePersonaTarget(objectInfo, goal);
                        gTarget = gTarget.Goal.GetOverridedTargetAtFind(visit, gTarget);
                        if (gTarget == null) continue;
                        if (!visit.Nature.IsGoalEnabled(gTarget.Goal)) continue;
                        return gTarget;
                    }
                }
            }
            return base.FindGotoSleepTarget();
        }

        protected override IEnumerable<GamePersonaTarget> FindNewTargets()
        {
            if (visit.IsOver) return Enumerable.Empty<GamePersonaTarget>();
            // sleepMode holds on 25% of calls while the universe needs sleep. A visitor that must
            // leave gets no targets in that case.
            var sleepMode = universe.Try(out var desUniverse) && desUniverse.IsNeedToSleep && GameRandom.Default.IsTrue(0.25f);
            if (sleepMode && visit.IsVisitMustToOut()) return Enumerable.Empty<GamePersonaTarget>();

            // Normally uses the shared buffer; a nested call made while the buffer is in use gets
            // a new list.
            var resultTargets = findNewTargetsUsed ? useTemporarySubList() : findNewTargets;
            findNewTargetsUsed = true;
            resultTargets.Clear();

            List<GamePersonaTarget> useTemporarySubList()
            {
                return new List<GamePersonaTarget>();
            }

            try
            {
                // Weak needs are collected only until the first strong (non-weak) need appears.
                // That need clears the list, and from then on only strong needs are added.
                var allowAnyTargets = true;

                // Goals are tried in EnabledAutoGoals order, and the loop stops after the first
                // goal that leaves any target, so earlier goals take precedence.
                foreach (var goal in visit.Nature.EnabledAutoGoals)
                {
                    if (!goal.IsAvailableNowFor(visit)) continue;
                    var target2 = goal.DeterminateTarget(visit);
                    // The goal-level target is added without the weak or strong check, although a
                    // later strong need can still clear it.
                    if (target2 != null) resultTargets.Add(target2);
                    if (visit.StationBlock != null)
                    {
                        foreach (var blockItemInfo in visit.StationBlock.FindNearBlockItemsFor(visit))
                        {
                            var (stationBlock, xQ, yC) = blockItemInfo;
                            if (stationBlock.State == StationBlockState.REQUIRE_DESTRUCTED) continue;
                            // In sleep mode the blocks themselves are not scored, only their
                            // objects.
                            if (!sleepMode)
                            {
                                var blockNeed2 = goal.DeterminateNeedForBlock(visit, stationBlock, xQ, yC);
                                if (allowAnyTargets || !blockNeed2.Weak)
                                {
                                    if (blockNeed2.Weight > 0)
                                    {
                                        if (!blockNeed2.Weak && allowAnyTargets)
                                        {
                                            allowAnyTargets = false;
                                            resultTargets.Clear();
                                        }
                                        var gpt2 = new GamePersonaTarget(stationBlock, blockNeed2, goal);
                                        gpt2 = gpt2.Goal.GetOverridedTargetAtFind(visit, gpt2);
                                        if (gpt2 != null && visit.Nature.IsGoalEnabled(gpt2.Goal)) resultTargets.Add(gpt2);
                                    }
                                }
                            }

                            cacheObjects.Clear();
                            stationBlock.ExtractFoundObjectsFor(cacheObjects, visit);

                            foreach (var objectInfo in cacheObjects)
                            {
                                var objectNeed = GoalNeed.NONE;
                                // In sleep mode a positive sleep need is used; otherwise the
                                // goal's regular need is used.
                                if (sleepMode)
                                {
                                    var sleepNeed = goal.DeterminateNeedForSleep(visit, objectInfo, xQ, yC);
                                    if (sleepNeed.Weight > 0)
                                    {
                                        objectNeed = sleepNeed;
                                    }
                                }

                                if (objectNeed.Weight == 0)
                                    objectNeed = goal.DeterminateNeed(visit, objectInfo, xQ, yC);
                                if (!allowAnyTargets && objectNeed.Weak) continue;
                                if (objectNeed.Weight <= 0) continue;
                                if (!objectNeed.Weak && allowAnyTargets)
                                {
                                    allowAnyTargets = false;
                                    resultTargets.Clear();
                                }
                                var gpt1 = new GamePersonaTarget(objectInfo, goal, objectNeed);
                                gpt1 = gpt1.Goal.GetOverridedTargetAtFind(visit, gpt1);
                                if (gpt1 != null && visit.Nature.IsGoalEnabled(gpt1.Goal)) resultTargets.Add(gpt1);
                            }
                        }
                    }

                    if (resultTargets.Count > 0) break;
                }

                // Copied to an array, so the returned sequence does not depend on the shared list,
                // which the next call clears. Block-only targets always pass; object targets must
                // be unbroken and, unless the goal can use busy objects, not busy.
                var allowTargets = resultTargets
                    .Where(it => it.Object == null || !it.Object.IsBroken)
                    .Where(it => it.Object == null ? true : it.Goal.CanUseBusyObjects ? true : !it.Object.IsBusy)
                    .ToArray();

                // Sleep mode with nothing usable returns empty instead of falling back to waiting
                // or walking.
                if (sleepMode && allowTargets.Length == 0) {
                    return Enumerable.Empty<GamePersonaTarget>();
                }

                if (allowTargets.Length == 0 && visit.Nature.HasGoal(Goals.WAIT))
                {
                    // With a WAIT goal, the three highest-weight busy or broken objects that have
                    // enabled sessions become the waiting candidates.
                    GamePersonaTarget[] waitingVars = resultTargets
                        .Where(it => it.Object != null && (it.Object.IsBroken || it.Object.IsBusy))
                        .Where(it => it.Object.Type.SessionSpec.Enabled)
                        .OrderByDescending(target => target.PriorityWeight)
                        .Take(3)
                        .ToArray();

                    if (waitingVars.Length != 0)
                    {
                        // On half of the calls, or always when a candidate's session time exceeds
                        // 12, a nearby seat is tried first. Otherwise, or when no seat is found,
                        // the visitor waits in the candidates' blocks with their original need.
                        if (GameRandom.Default.IsTrue(0.5f) || waitingVars.Any(target => target.Object.GetSessionTime() > 12))
                        {
                            var findWaitingTargets = FindWaitingTargetFor(waitingVars);
                            if (findWaitingTargets.Count > 0) return findWaitingTargets;
                        }
                    }

                    if (waitingVars.Length != 0)
                    {
                        return waitingVars.Select(it => new GamePersonaTarget(it.Block, it.GoalNeed, Goals.WAIT)
                        );
                    }
                }

                if (allowTargets.Length == 0 && visit.Nature.HasGoal(Goals.IDLE_WALK))
                {
                    var currentBlock = visit.StationBlock ?? Deps.SpaceStation.Apply(it => it.RootBlock);

                    // Idle walk takes nearSize accessible nearby blocks, excluding root and
                    // gateway, in random order, each weighted by its size. The current block, or
                    // the station root block when the visitor has none, is weighted size *
                    // nearSize * 2; for example, size 2 with nearSize 4 gives 16.
                    var nearSize = GameRandom.Default.Range(3, 7);
                    var idleNearGpm = currentBlock.FindNearBlocksFor(visit)
                        .Where(it => it.Type.Kind != StoryStationBlockKind.ROOT)
                        .Where(it => it.Type.Kind != StoryStationBlockKind.GATEWAY)
                        .Where(it => it.IsAccessibleFor(visit))
                        .Take(nearSize).Randomized()
                        .Select(
                            it => new GamePersonaTarget(it, new GoalNeed {Weight = it.Size}, Goals.IDLE_WALK) {Important = true});
                    var idleGpm = new GamePersonaTarget(currentBlock, new GoalNeed {Weight = currentBlock.Size * nearSize * 2}, Goals.IDLE_WALK)
                        {Important = true};
                    // This final filter drops the current block when it is root or gateway. The
                    // sort is stable, so the random order only decides ties.
                    return idleNearGpm.Append(idleGpm)
                        .Where(it => it.Block.Type.Kind != StoryStationBlockKind.ROOT)
                        .Where(it => it.Block.Type.Kind != StoryStationBlockKind.GATEWAY)
                        .OrderByDescending(target => target.PriorityWeight);
                }

                // By default returns at most three usable targets, those with the highest priority
                // weight.
                return allowTargets
                    .OrderByDescending(target => target.PriorityWeight)
                    .Take(3);
            }
            finally
            {
                // Only the call that took the shared buffer releases it, so a nested call using
                // its own list leaves the flag set for its caller.
                if (resultTargets == findNewTargets) findNewTargetsUsed = false;
            }
        }
    }
}
