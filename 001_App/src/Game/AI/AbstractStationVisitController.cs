/*
 * Moves one visitor around the station, one decision at a time. Tick is called repeatedly: while
 * `busy` it only checks whether the goal lets it switch targets, otherwise it queues
 * FindNextTarget on a background executor and applies the result in the callback. ApplyTarget
 * starts NextBlock, which recomputes an A* path on each step and walks to the next block's
 * entrance, calling itself again on arrival, or hands the ride to a lift whose callbacks resume
 * NextBlock on exit. When the path is empty, NextObject walks to the object, visitor or block, and
 * Action starts the session. The `busy` and `processing` flags are shared by all these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.View;
using Common;
using Common.Unity;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.AI {
    public abstract class AbstractStationVisitController {

        /// <summary>
        /// The visit this controller drives; every target, flag and view change goes through it.
        /// </summary>
        protected readonly GamePersonaVisit visit;

        /// <summary>
        /// True while a walk, lift ride or object approach for the current target is under way;
        /// every step that fails, finishes or drops the target sets it back to false so Tick
        /// searches again.
        /// </summary>
        bool busy;
        /// <summary>
        /// True from queueing the background search until either of its callbacks runs, so Tick
        /// never starts a second search while one is in flight.
        /// </summary>
        bool processing;

        protected AbstractStationVisitController(GamePersonaVisit visit) {

            this.visit = visit;
        }

        /// <summary>
        /// Candidates for the weighted pick in FindNewTarget; an empty sequence makes it fall back
        /// to FindNewDefaultTarget.
        /// </summary>
        protected abstract IEnumerable<GamePersonaTarget> FindNewTargets();

        /// <summary>
        /// When true, a WAIT target created because an object's queue refused this visitor keeps
        /// the refused target as its NextTarget, so FindNewTarget returns it again afterwards.
        /// </summary>
        protected virtual bool holdTargetOnWait => false;

        /// <summary>
        /// Goal used by FindHomeTarget; returning null disables home targets entirely.
        /// </summary>
        protected virtual AbstractStationGoal IdleGoal => Goals.IDLE;

        /// <summary>
        /// Runs on every Tick that passes all guards; it may free the visit, which Tick checks
        /// right after.
        /// </summary>
        protected virtual void DoAdditionalAction() { }

        public void Tick() {

            if (processing) return;

            // Acts only on a bound visit with no active session, a Result, state ON_STATION and
            // neither Freeze nor Unlocated (Unlocated is set for the length of a lift ride).
            if (this.visit.IsFree || this.visit.Session.Activated) {

                return;
            }
            if (this.visit.Result == null) {

                return;
            }

            if (this.visit.State != GamePersonaVisitState.ON_STATION) {

                return;
            }
                

            if (this.visit.Flags.HasFlag(GamePersonaFlags.Freeze)) {

                return;
            }
            if (this.visit.Flags.HasFlag(GamePersonaFlags.Unlocated)) {

                return;
            }

            DoAdditionalAction();
            if (this.visit.IsFree) return;
            

            // A missing or completed target ends the busy phase so a new target is looked for
            // below.
            if (this.visit.CurrentTarget == null || this.visit.CurrentTarget.IsCompleted) {

                busy = false;
            }
            // A target with no block, object or visit has nowhere to walk to, so it is cleared.
            if (this.visit.CurrentTarget?.Block == null) {

                if (this.visit.CurrentTarget?.Object == null) {

                    if (this.visit.CurrentTarget?.Visit == null) {

                        busy = false;
                        this.visit.SetTarget(null);
                    }
                }
            }

            // While busy, a new target replaces the current one only if the goal allows a change
            // and the new goal differs, so the same goal is not restarted mid-walk; no background
            // search runs while busy.
            if (this.busy && this.visit.CurrentTarget != null) {

                if (this.visit.CurrentTarget.Goal.CanChangeDecision(this.visit, this.visit.CurrentTarget)) {

                    var target = FindNewTarget();
                    if (target != null && target.Goal != this.visit.CurrentTarget.Goal) {

                        this.ApplyTarget(target);
                    }
                }
                return;
            }

            if (!busy) {

                // An Important target that is no longer busy is downgraded and walked again: its
                // pending lift request is dropped and NextBlock resumes the route instead of a new
                // target being chosen.
                if (this.visit.CurrentTarget?.Important == true) {

                    this.visit.CurrentTarget.Important = false;
                    if (this.visit.StationBlock.HasLift) if (Deps.SpaceStation.Exists) Deps.SpaceStation.Get.FindLift(this.visit.StationBlock)?.RemoveRequest(this.visit);
                    NextBlock();
                    return;
                }
            }

            // Both callbacks mark the old target completed and clear `processing`, so even after a
            // failing search the next Tick can search again.
            this.processing = true;
            BackgroundExecutor.Default.Apply(FindNextTarget, exception => {
                
                this.visit?.CurrentTarget?.MarkCompleted();
                this.processing = false;
                Debug.LogError(exception.Message);
                Debug.LogException(exception);
                
            }, target => {

                this.visit?.CurrentTarget?.MarkCompleted();
                this.processing = false;
                // A null result applies nothing; the completed target makes the next Tick search
                // again.
                if (target != null) this.ApplyTarget(target);

            });
        }
        

        /// <summary>
        /// Returns SetTarget's result. On success any lift request from the current block is
        /// removed, because the route is computed again, and pathing starts at once.
        /// </summary>
        public bool ApplyTarget(GamePersonaTarget target) {

            var result = this.visit.SetTarget(target);
            EditorDebug.Log($"Visit ({this.visit}): ApplyTarget({target}) -> {result}");
            if (result) {

                var targetBlock = this.visit.StationBlock;
                if (targetBlock != null && targetBlock.HasLift && Deps.SpaceStation)
                    Deps.SpaceStation.Get.FindLift(this.visit.StationBlock)?.RemoveRequest(this.visit);

                NextBlock(true);
                return true;
            }
            return false;

        }

        GamePersonaTarget FindNextTarget() {

            // A visit that is over gets only a home or exit target, never one of the candidates.
            return this.visit.IsOver ? FindNewDefaultTarget() : FindNewTarget();
        }

        /// <summary>
        /// Keeps the current target if its object is owned by and accessible to this visitor;
        /// otherwise scans the objects near the current block for an owned one in normal state or
        /// NEW_DESTROY and returns an idle target for it with need ONE. Returns null when the idle
        /// goal is missing or disabled, or no owned object qualifies.
        /// </summary>
        protected virtual GamePersonaTarget FindHomeTarget() {

            if (this.IdleGoal == null) return null;
            if (!this.visit.Nature.IsGoalEnabled(this.IdleGoal)) return null;

            if (this.visit.CurrentTarget?.Object?.IsOwner(this.visit) == true
                && this.visit.CurrentTarget?.Object?.IsAccessibleFor(this.visit) == true) {

                return this.visit.CurrentTarget;
            }

            // Shared scratch list, cleared before filling so results from an earlier call don't
            // mix in.
            this.nearObjectsCache.Clear();
            this.visit.StationBlock.ExtractNearObjectsFor(this.visit, this.nearObjectsCache);
            foreach (var objectInfo in this.nearObjectsCache) {

                if (objectInfo.IsOwner(this.visit)) {

                    if (objectInfo.HasNormalState || objectInfo.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY) {

                        return new GamePersonaTarget(objectInfo, this.IdleGoal, GoalNeed.ONE);
                    }
                }
            }
            this.nearObjectsCache.Clear();
            return null;
        }

        /// <summary>
        /// Home comes first; otherwise an EXIT target at the exit block. Returns null if there is
        /// no station or exit block, if the visitor always stays on the station, or if EXIT is
        /// disabled.
        /// </summary>
        protected virtual GamePersonaTarget FindNewDefaultTarget() {

            var homeTarget = FindHomeTarget();
            if (homeTarget != null) return homeTarget;

            if (!Deps.SpaceStation) return null;
            if (Deps.SpaceStation.Get.ExitBlock == null) return null;

            if (this.visit.Nature.IsAlwaysOnStation()) return null;

            if (this.visit.Nature.IsGoalEnabled(Goals.EXIT) == false) {

                return null;
            }
            return new GamePersonaTarget(Deps.SpaceStation.Get.ExitBlock, GoalNeed.ONE, Goals.EXIT);
        }

        GamePersonaTarget FindNewTarget() {

            // A chained NextTarget, such as the one held by a WAIT, wins over a fresh search.
            if (this.visit.CurrentTarget?.NextTarget != null) {

                return this.visit.CurrentTarget?.NextTarget;
            }

            // Each goal may swap its target at selection time. The array is built once because it
            // is read twice.
            var allTargets = this
                .FindNewTargets()
                .Select(target => target.Goal.GetOverridedTargetAtSelect(visit, target))
                .ToArray()
                ;

            switch (allTargets.Length) {
                case 0: return FindNewDefaultTarget();
                case 1: return allTargets[0];

                // Weighted random choice: weights 3, 1, 2 give the bands [0,3), [3,4) and [4,6)
                // over a sum of 6, so a roll of 3 picks the second candidate.
                default: {

                    var sumWeight = 0;
                    for (int index = allTargets.Length - 1; index >= 0; index--) sumWeight += allTargets[index].PriorityWeight;
                    var random = GameRandom.Default.Range(0, sumWeight);

                    var curWeight = 0;
                    foreach (var target in allTargets) {
                        if (random >= curWeight && random < curWeight + target.PriorityWeight) {

                            return target;
                        }
                        curWeight += target.PriorityWeight;
                    }

                    // Reached when no band holds the roll, for example a roll equal to the sum or
                    // all weights zero; the last candidate is used.
                    return allTargets[allTargets.Length - 1];
                }
            }
        }

        /// <summary>
        /// Subclass hook; the base class offers no sleep target.
        /// </summary>
        protected virtual GamePersonaTarget FindGotoSleepTarget() {

            return null;
        }

        /// <summary>
        /// Sets the sleep target, ends the session with the given arguments, and lets Action start
        /// a session for it directly, without walking, unless a session is still active.
        /// </summary>
        public bool TryGotoSleep() {
            var target = this.FindGotoSleepTarget();
            if (target != null) {

                this.visit.SetTarget(target);
                this.visit.EndSession(false, true);
                this.Action();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Synchronous form of FindNextTarget that applies the result at once; NextLift uses it
        /// when no floor change is needed.
        /// </summary>
        bool NextAction() {

            var target = this.visit.IsOver ? FindNewDefaultTarget() : FindNewTarget();
            if (target != null) {

                this.ApplyTarget(target);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completion callback for the final walk: starts a session at the current target unless
        /// one is already active, and ends the busy phase.
        /// </summary>
        void Action() {

            if (this.visit.Session.Activated) return;
            if (this.visit.CurrentTarget != null) {

                this.visit.StartSession(this.visit.CurrentTarget, true);
            }
            this.busy = false;
        }

        /// <summary>
        /// Last step of a route, reached when no blocks remain between the visitor and its target.
        /// </summary>
        void NextObject() {

            var target = this.visit.CurrentTarget;
            if (target == null) {

                this.busy = false;
                return;
            }

            this.busy = true;

            var objectInfo = target.Object;
            if (objectInfo != null) {

                // A destroyed object, or one without a view, can't be reached, so the target is
                // dropped.
                if (objectInfo.State == GameSpaceStation.StationObjectInfoState.DESTROYED || objectInfo.View == null) {

                    this.busy = false;
                    this.visit.SetTarget(null);
                    return;
                }
                // The object is in another block, so pathing runs again first.
                if (this.visit.StationBlock != target.Block) {

                    this.NextBlock();
                    return;
                }

                // Goals that may use busy objects skip the queue. Otherwise the visitor must join
                // the object's queue, and on refusal a WAIT target in the same block replaces the
                // current one.
                if (target.Goal.CanUseBusyObjects || objectInfo.AddQueue(this.visit)) {

                    // View walks here go through Dispatcher.Invoke; on arrival Action starts the
                    // session.
                    Dispatcher.Invoke(() => {
                        this.visit.Result.MiniView.WalkTo(objectInfo.View, 0f, this.Action);
                    });

                } else {

                    this.ApplyTarget(new GamePersonaTarget(target.Block, GoalNeed.ONE, Goals.WAIT) {
                        NextTarget = this.holdTargetOnWait ? target : null,
                    });
                    return;
                }

            } else {

                // With no object, the visitor follows another bound visitor that has a mini view,
                // and otherwise walks to the target block's view.
                var targetVisit = target.Visit;
                var currentGoal = target;

                if (targetVisit != null && targetVisit.IsFree == false) {

                    if (targetVisit.Result?.MiniView != null) {
                        Dispatcher.Invoke(() => {

                            // The final callback stops the walk by returning false: when the
                            // target was replaced, or when its goal is gone or no longer relevant,
                            // in which case the target is also cleared.
                            this.visit.Result.MiniView.WalkTo(targetVisit.Result.MiniView, 0f, Action, target.Goal.WalkToNearPosition, () => {
                                // A replaced target keeps its own walk: this one only stops.
                                if (this.visit.CurrentTarget != currentGoal) return false;
                                if (target?.Goal == null || target.Goal.IsRelevant(this.visit) == false) {

                                    this.busy = false;
                                    this.visit.SetTarget(null);
                                    return false;
                                }
                                return true;
                            });
                        });

                        return;
                    }
                }

                Dispatcher.Invoke(() => {
                    this.visit.Result.MiniView.WalkTo(target.Block.View, 0f, Action);
                });
            }
        }

        void NextBlock() {

            this.NextBlock(false);
        }

        /// <summary>
        /// One step of the route. The path is recomputed from the current block every step, so
        /// station changes made during a walk are taken into account.
        /// </summary>
        void NextBlock(bool init) {

            var currentTarget = this.visit.CurrentTarget;
            if (currentTarget == null || this.visit.StationBlock == null) {

                this.busy = false;
                return;
            }

            if (currentTarget.Goal.IsRelevant(this.visit) == false) {

                this.busy = false;
                this.visit.SetTarget(null);
                return;
            }

            this.busy = true;

            var fromBlock = this.visit.StationBlock;
            var targetBlock = currentTarget.Block;
            // Moving vertically between stacked lift blocks needs the departing block to be
            // accessible, and also the arriving block unless the visitor departs from a ROOT
            // block; all other moves are allowed.
            var targetPath = new StationBlockAStarSearch().FindPath(fromBlock, targetBlock, null, new StationBlockAStarSearchAccessibleFunc((info, from) => {

                if (info.HasLift) {

                    var isLifted = from != null && from.HasLift == true;
                    if (isLifted) {

                        if (info.BottomBlock == from || info.TopBlock == from) {

                            if (from.IsAccessibleFor(this.visit) == false) return false;
                        }
                    }

                    if (isLifted && from.Type.Kind != StoryStationBlockKind.ROOT) {

                        if (from.BottomBlock == info || from.TopBlock == info) {

                            if (info.IsAccessibleFor(this.visit) == false) return false;
                        }
                    }
                }

                return true;
            }));

            // Goals configured for it may fall back to a path that ignores accessibility.
            if (targetPath == null && currentTarget.Goal.Configuration.CanUseInaccessiblePaths) {

                targetPath = new StationBlockAStarSearch().FindPath(fromBlock, targetBlock, null, null);
            }

            // No route: the visitor stops, and with `busy` cleared Tick decides again.
            if (targetPath == null) {

                this.busy = false;

                return;
            }


            var outOfBlock = false;
            // The start block is removed from the path. When the visitor stands at a place inside
            // it (StationPlaceWhere not NONE), `outOfBlock` makes the first walk start from its
            // current x position.
            if (targetPath.Count > 0 && targetPath[0] == this.visit.StationBlock) {

                outOfBlock = this.visit.StationPlaceWhere != GameStationPlaceWhere.NONE;
                targetPath = targetPath.Skip(1).ToList();
            }

            // An empty path means the visitor is already in the target block.
            if (targetPath.Count == 0) {

                this.NextObject();

            } else {

                Dispatcher.Invoke(() => {
                    
                    // Enters the next block from the side facing the visitor: a mini view to the
                    // right of the block uses the right entrance. Lift blocks, and blocks without
                    // that entrance, use the hall centre.
                    var blockInfo = targetPath[0];
                    var blockView = blockInfo.View;
                    var isMonitorRight = this.visit.Result.MiniView.Transform.position.x > blockView.transform.position.x;
                    var enterPos = isMonitorRight ? blockView.HallRightEnter : blockView.HallLeftEnter;
                    if (enterPos == null || blockInfo.HasLift) enterPos = blockView.HallCenter;

                    Vector2 walkTarget;
                    if (outOfBlock) {

                        // Keeps the current x and steps 8 px toward the block, e.g. -8 when the
                        // visitor is on the right, with a random vertical offset from the
                        // Range(-2, 7) call.
                        walkTarget = new Vector2(this.visit.Result.MiniView.Transform.position.x, enterPos.position.y) + (new Vector2(isMonitorRight ? -8 : 8, GameRandom.Default.Range(-2, 7))).PixelToRelative();

                    } else {

                        walkTarget = (Vector2)enterPos.position + (new Vector2(0f, GameRandom.Default.Range(-2, 7))).PixelToRelative();
                        if (blockInfo.HasLift) {

                            // Lift blocks also get a random horizontal spread from Range(-22, 22).
                            walkTarget += (new Vector2(GameRandom.Default.Range(-22, 22), 0f)).PixelToRelative();
                        }
                    }

                    // A floor change through a lift: the route rides up to the last block before
                    // the first one that leaves the shaft (different x, or no lift). For example,
                    // path [L2, L3, L4, R4] with all L at one x gives index 3 and the floor of L4.
                    // If the whole path stays in the shaft, the last block's floor is used.
                    if (blockInfo.HasLift && this.visit.StationBlock.HasLift && this.visit.StationBlock.Floor != blockInfo.Floor) {

                        var index = targetPath.FindIndex(info => info.Position.x != blockInfo.Position.x || info.HasLift == false);
                        if (index > -1) {

                            this.NextLift(targetPath[index - 1].Floor);

                        } else {

                            this.NextLift(targetPath[targetPath.Count - 1].Floor);
                        }

                    } else {

                        // A level move: walk, then NextBlock again on arrival, one block per walk.
                        this.visit.Result.MiniView.WalkTo(walkTarget, 0f, false, this.NextBlock, null);
                    }
                });
            }
        }

        /// <summary>
        /// Requests a lift ride; on the same floor the visitor picks its next action instead. Where
        /// no lift is found (a block the station's lifts don't hold, e.g. of a station left behind)
        /// the visitor stops and Tick searches again: picking at once would choose a target behind
        /// the same lift and recurse through NextBlock without end.
        /// </summary>
        void NextLift(int targetFloor) {

            var target = this.visit.CurrentTarget;
            if (target == null) {

                this.busy = false;
                return;
            }

            var currentFloor = this.visit.StationBlock.Floor;

            if (currentFloor == targetFloor) {

                this.NextAction();
                return;
            }

                // Any earlier request by this visitor is removed before the new one is added.
                var lift = Deps.SpaceStation.Get.FindLift(this.visit.StationBlock);
                if (lift != null) {
                    var request = new GameSpaceStation.StationBlockLiftRequest() {
                        owner = this.visit,
                        currentFloor = currentFloor,
                        targetFloor = targetFloor,
                        onComeIn = this.WhenLiftComeIn,
                        onComeOut = this.WhenLiftComeOut,
                        onInside = this.WhenLiftInside,
                        onOutside = this.WhenLiftOutside,
                    };

                    lift.RemoveRequest(this.visit);
                    lift.Request(request);

                } else {

                    this.busy = false;
                }
        }

        /// <summary>
        /// Marks the visitor Unlocated so Tick stays idle during the ride, then walks to the lift
        /// door's inside point with random jitter before calling onDone. If the visit is free or
        /// the block has no lift door, onDone is called at once.
        /// </summary>
        void WhenLiftComeIn(GameSpaceStation.StationBlockInfo block, Action onDone) {

            if (this.visit.IsFree) {

                onDone?.Invoke();
                return;
            }

            this.visit.Flags |= GamePersonaFlags.Unlocated;
            if (block != null && block.View.LiftDoor) {

                var pos = (block.View.LiftDoor ? block.View.LiftDoor.InsidePoint.position : block.View.HallCenter.position);
                pos += (new Vector3(GameRandom.Default.Range(-8, 8), GameRandom.Default.Range(-2, 3))).PixelToRelative();

                this.visit.Result.MiniView.WalkTo(pos.SnapToPixel(), 0f, false, () => {

                    onDone?.Invoke();

                }, null);

            } else {

                onDone?.Invoke();
            }
        }

        /// <summary>
        /// Clears Unlocated, walks to the hall centre with jitter, then NextBlock continues the
        /// route from the new floor. If the visitor is not in the given block, it only stops.
        /// </summary>
        void WhenLiftComeOut(GameSpaceStation.StationBlockInfo block) {

            if (this.visit.IsFree) return;

            if (this.visit.StationBlock != block || block == null) {

                this.busy = false;
                return;
            }

            var pos = block.View.HallCenter.position;
            pos += (new Vector3(GameRandom.Default.Range(-8, 8), GameRandom.Default.Range(-2, 3))).PixelToRelative();

            this.visit.Flags &= ~GamePersonaFlags.Unlocated;
            this.visit.Result.MiniView.WalkTo(pos.SnapToPixel(), 0f, false, this.NextBlock, null);
        }

        /// <summary>
        /// Hides the mini view for the ride, if the visitor is in the given block.
        /// </summary>
        void WhenLiftInside(GameSpaceStation.StationBlockInfo block) {

            if (this.visit.IsFree) return;

            if (this.visit.StationBlock != block || block == null) {

                this.busy = false;
                return;
            }

            this.visit.Result.MiniView.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the visitor again at the door's inside point or the hall centre, keeping its z
        /// through WithXY, and idles it; a goal that stopped being relevant during the ride drops
        /// the target.
        /// </summary>
        void WhenLiftOutside(GameSpaceStation.StationBlockInfo block) {

            if (this.visit.IsFree || block == null) return;

            var miniView = this.visit.Result.MiniView;
            Vector3 pos;
            var t = miniView.Transform;
            if (block.View.LiftDoor) {

                pos = t.position.WithXY(block.View.LiftDoor.InsidePoint.position + (new Vector3(GameRandom.Default.Range(-8, 8), 0f)).PixelToRelative());

            } else {

                pos = t.position.WithXY(block.View.HallCenter.position);
            }

            miniView.MoveTo(pos.SnapToPixel());
            miniView.gameObject.SetActive(true);
            miniView.Idle();

            if (this.visit.CurrentTarget != null && this.visit.CurrentTarget.Goal.IsRelevant(this.visit) == false) {

                this.busy = false;
                this.visit.SetTarget(null);
            }
        }

        /// <summary>
        /// Scratch list filled by FindHomeTarget.
        /// </summary>
        readonly List<GameSpaceStation.StationObjectInfo> nearObjectsCache = new List<GameSpaceStation.StationObjectInfo>();

    }
}
