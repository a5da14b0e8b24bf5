/*
 * Parasite personas use this visit controller to choose where to go next, returning up to three
 * targets from each search. While standing in a storage block, a parasite may also drop trash
 * objects. FindNewTargets takes the enabled auto goals in order. For each goal it scores the
 * blocks and found objects that visit.StationBlock.EachApplyBlock hands to its callback, and it
 * stops at the first goal that produces any target. A strong need outranks all weak ones, because
 * the first strong need discards everything gathered so far. GarbageGenerate runs as the
 * DoAdditionalAction override, and cacheObjects is a scratch list reused for every block scanned.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using static App.Game.GameSpaceStation;


namespace App.Game.AI
{
    public class ParasiteStationVisitController : AbstractStationVisitController
    {
        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        /// <summary>
        /// Scratch list refilled for each block during FindNewTargets. It is cleared before every
        /// ExtractFoundObjectsFor call so objects from one block never carry over to the next.
        /// </summary>
        private readonly List<StationObjectInfo> cacheObjects = new();


        public ParasiteStationVisitController(GamePersonaVisit visit) : base(visit)
        {
        }

        /// <summary>
        /// Drops one trash station object beside the persona and takes that object's garbage amount
        /// out of the persona's resources. Every guard must pass first: a universe exists, the
        /// persona is inside a block whose type kind is STORAGE, it carries the story's garbage
        /// resource, and that resource's value factor is above 0.75.
        /// </summary>
        private void GarbageGenerate()
        {
            if (!universe || visit.StationPlaceWhere != GameStationPlaceWhere.BLOCK) return;
            if (visit.StationBlock is not { Type.Kind: StoryStationBlockKind.STORAGE }) return;
            if (!visit.Resources.TryGet(universe.Get.Story.GarbageResource, out var resource)) return;
            // A factor of exactly 0.75 still returns; 0.8 goes on.
            if (visit.Resources.GetValueFactor(resource) <= 0.75f) return;
            // Rolls above 75 end the call, so only part of the calls that reach here spawn
            // anything.
            if (GameRandom.Default.Range(0, 100) > 75) return;
            // Only station object views of the garbage resource whose name contains "Trash" are
            // candidates; with none, OneOfEnumerable gives null and the call ends below.
            var spawn = GameRandom.Default.OneOfEnumerable(resource.Type.ViewStationObjects
                .Where(stationObject => stationObject.Name.Contains("Trash")));
            if (spawn == null) return;

            // When the chosen trash object holds the garbage resource, the persona shows a
            // "shhh.." thought and loses exactly that object's amount. Otherwise the object still
            // spawns and nothing is deducted.
            if (spawn.Resources.TryGet(resource.Type, out var spawnResource))
            {
                visit.Think(new GamePersonaVisitThink(spawnResource.GetLinkIcon(), "shhh..", 15));
                resource.Dec(spawnResource.Value, visit.Resources);
            }

            // The object appears up to 0.35 left or right of the persona's mini view and 0.15 to
            // 0.2 above it, in the persona's current place, and RequireDestroy is called on the
            // added object.
            visit.StationBlock!.AddFreeObject(spawn, visit.Result.MiniView.Transform.position
                                                     + new UnityEngine.Vector3(
                                                         GameRandom.Default.Range(-0.35f, 0.35f),
                                                         GameRandom.Default.Range(0.15f, 0.2f)),
                visit.StationPlaceWhere).RequireDestroy();
        }
        protected override void DoAdditionalAction()
        {
            GarbageGenerate();
        }

        /// <summary>
        /// Targets come from three sources per goal: the goal's own DeterminateTarget, each
        /// accessible block, and each object found in those blocks. If the goal's own target is
        /// Important, the goal loop stops at once and no blocks are scanned.
        /// </summary>
        protected override IEnumerable<GamePersonaTarget> FindNewTargets()
        {
            List<GamePersonaTarget> targets = new();
            // This flag stays true until the first strong need with positive weight is seen.
            // Example: weak targets A and B are collected, then strong C appears, so the list
            // becomes [C]. A later weak D is ignored, but a later strong E is added.
            bool allWeak = true;
            foreach (AbstractStationGoal goal in visit.Nature.EnabledAutoGoals)
            {
                if (!goal.IsAvailableNowFor(visit)) continue;
                GamePersonaTarget goalSpecifiedTarget = goal.DeterminateTarget(visit);
                if (goalSpecifiedTarget != null)
                {
                    targets.Add(goalSpecifiedTarget);
                    // This break leaves the whole goal loop, not just this goal, so later goals
                    // are not consulted.
                    if (goalSpecifiedTarget.Important) break;
                }

                // The callback returns true for every block. Block needs are scored before object
                // needs within each block.
                visit.StationBlock?.EachApplyBlock((info, step, distance) =>
                {
                    // An inaccessible block adds neither a block target nor targets for its
                    // objects.
                    if (info.IsAccessibleFor(visit))
                    {
                        GoalNeed blockNeed = goal.DeterminateNeedForBlock(visit, info, step, distance);
                        if (allWeak || !blockNeed.Weak)
                        {
                            if (blockNeed.Weight > 0)
                            {
                                if (!blockNeed.Weak && allWeak)
                                {
                                    allWeak = false;
                                    targets.Clear();
                                }

                                var blockTarget = new GamePersonaTarget(info, blockNeed, goal);
                                // The goal may swap or cancel the target. A null result, or one
                                // whose goal (possibly a different goal after the swap) is
                                // disabled, is dropped.
                                blockTarget = blockTarget.Goal.GetOverridedTargetAtFind(visit, blockTarget);
                                if (blockTarget != null && visit.Nature.IsGoalEnabled(blockTarget.Goal))
                                {
                                    targets.Add(blockTarget);
                                }
                            }
                        }

                        cacheObjects.Clear();
                        info.ExtractFoundObjectsFor(cacheObjects, visit);
                        foreach (StationObjectInfo stationObjectInfo in cacheObjects)
                        {
                            // Objects follow the same weak and strong rules as blocks, so a strong
                            // object need also clears earlier weak block targets.
                            GoalNeed need = goal.DeterminateNeed(visit, stationObjectInfo, step, distance);
                            if (allWeak || !need.Weak)
                            {
                                if (need.Weight > 0)
                                {
                                    if (!need.Weak && allWeak)
                                    {
                                        allWeak = false;
                                        targets.Clear();
                                    }

                                    var target = new GamePersonaTarget(stationObjectInfo, goal, need);
                                    target = target.Goal.GetOverridedTargetAtFind(visit, target);
                                    if (target != null && visit.Nature.IsGoalEnabled(target.Goal))
                                    {
                                        targets.Add(target);
                                    }
                                }
                            }
                        }
                    }

                    return true;
                });
                // Goal order acts as priority: the first goal that produced anything ends the
                // search.
                if (targets.Count > 0) break;
            }

            // Idle walking in the current block is the fallback, and only when no goal produced a
            // target.
            if (targets.Count == 0 && visit.Nature.IsGoalEnabled(Goals.IDLE_WALK))
            {
                targets.Add(new GamePersonaTarget(visit.StationBlock, GoalNeed.ONE, Goals.IDLE_WALK));
            }

            // Broken or busy objects are removed, while targets with no object pass both checks.
            // The rest are ranked by PriorityWeight and the top three are kept. Filtering runs
            // after the goal loop has stopped, so if every target of the winning goal is filtered
            // out, the result is empty rather than falling through to later goals or idle walking.
            return targets
                .Where(it => it.Object is not { IsBroken: true })
                .Where(it => it.Object is not { IsBusy: true })
                .OrderByDescending(target => target.PriorityWeight)
                .Take(3);
        }
        
    }
}
