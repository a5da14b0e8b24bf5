/*
 * Converts the space station's block graph, lift shafts and maintenance-visit pairings to and from
 * GameSpaceStationData, finds blocks by position, and models lift shafts. LoadData first clears
 * all current state, rebuilds every block, links neighbours by uid and registers the live ones,
 * then rebuilds lifts from saved block uids and extends them with lift blocks found below.
 * StationBlockLift keeps its blocks sorted by floor number and tracks passengers in three lists:
 * waiting outside, already inside, and still walking in. Fill handles the lift's current floor: it
 * boards waiting requests going the lift's way, widens the target floor, and lets out requests
 * whose target is this floor. Door helpers fire the request callbacks once each door animation
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.DB;
using App.DB.Data;
using App.DB.Support;
using App.View;
using Common;
using Common.DI;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Game
{
    /// <summary>
    ///     <para>Домен ролевой игры с колонией</para>
    /// </summary>
    public partial class GameSpaceStation
    {
        private static readonly InjectHolder<GameProtagonist> protagonist = Deps.Protagonist;

        /// <summary>
        /// Only blocks reached from RootBlock are written, so with no root the saved block list is
        /// empty; visit pairs are stored as uid-to-uid maps.
        /// </summary>
        public GameSpaceStationData ToData()
        {
            var data = new GameSpaceStationData
            {
                Closed = closed,
                State = State,
                Blocks = new List<GameSpaceStationData.StationBlockData>(),
                Lifts = lifts.Select(lift => lift.ToData()).ToList(),
                MaintenanceVisits = new Dictionary<string, string>(),
                MaintenanceVisitVisits = new Dictionary<string, string>()
            };

            foreach ((StationObjectInfo objectInfo, GamePersonaVisit visit) in maintenanceVisits)
                data.MaintenanceVisits[objectInfo.Uid] = visit.Uid;

            // Each pair maps a visit's uid to the uid of its maintenance visit.
            foreach ((GamePersonaVisit visit, GamePersonaVisit maintenanceVisit) in maintenanceVisitVisits)
                data.MaintenanceVisitVisits[visit.Uid] = maintenanceVisit.Uid;

            RootBlock?.EachBlock((info, step, distance) => data.Blocks.Add(info.ToData()));

            return data;
        }

        public void LoadData(GameSpaceStationData data)
        {
            // Clears blocks, objects and lifts first so loaded data never mixes with the previous
            // station.
            DestroyAll();
            closed = data.Closed;
            state = data.State;
            rootBlock = null;

            // Pass one builds an info for every saved block, destructed ones included, so that any
            // uid a neighbour or lift refers to can be resolved in the next passes.
            var loadedBlocks =
                new Dictionary<string, KeyValuePair<GameSpaceStationData.StationBlockData, StationBlockInfo>>();
            foreach (GameSpaceStationData.StationBlockData blockData in data.Blocks)
            {
                var blockInfo = new StationBlockInfo(blockData);
                // If several blocks are of the ROOT kind, the last one read wins.
                if (blockInfo.Type.Kind == StoryStationBlockKind.ROOT) rootBlock = blockInfo;
                loadedBlocks[blockInfo.Uid] =
                    new KeyValuePair<GameSpaceStationData.StationBlockData, StationBlockInfo>(blockData, blockInfo);
            }

            foreach (GameSpaceStationData.StationBlockData blockData in data.Blocks)
            {
                // Destructed blocks stay in the lookup but get no neighbour links and are not
                // registered.
                if (blockData.State == StationBlockState.DESTRUCTED) continue;

                StationBlockInfo blockInfo = loadedBlocks[blockData.Uid].Value;

                // A link is set only when the saved uid exists in this save; unknown uids leave
                // that side unlinked.
                if (blockData.TopBlockUid != null && loadedBlocks.TryGetValue(blockData.TopBlockUid, out var top))
                    blockInfo.TopBlock = top.Value;
                if (blockData.BottomBlockUid != null &&
                    loadedBlocks.TryGetValue(blockData.BottomBlockUid, out var bottom))
                    blockInfo.BottomBlock = bottom.Value;
                if (blockData.LeftBlockUid != null && loadedBlocks.TryGetValue(blockData.LeftBlockUid, out var left))
                    blockInfo.LeftBlock = left.Value;
                if (blockData.RightBlockUid != null &&
                    loadedBlocks.TryGetValue(blockData.RightBlockUid, out var right))
                    blockInfo.RightBlock = right.Value;

                // Only blocks saved as WORKING get FinishBuild.
                if (blockInfo.State == StationBlockState.WORKING) blockInfo.FinishBuild();

                RegisterBlock(blockInfo);
            }

            // Caches are cleared only after every link is set, so nothing keeps values computed
            // from a half-linked graph.
            foreach (StationBlockInfo blockInfo in AllBlocks) blockInfo.ClearCache();

            // A lift is kept only if all its block uids resolve; one unknown uid drops the whole
            // shaft.
            foreach (GameSpaceStationData.StationBlockLiftData liftData in data.Lifts)
            {
                var lift = new StationBlockLift();
                bool missingBlock = false;
                foreach (string blockUid in liftData.BlockUids)
                    if (loadedBlocks.TryGetValue(blockUid, out var liftBlock))
                    {
                        lift.AddFloorBlock(liftBlock.Value);
                    }
                    else
                    {
                        missingBlock = true;
                        break;
                    }

                if (!missingBlock) lifts.Add(lift);
            }

            // дополняем шахты лифтовыми блоками, присоединенными снизу
            foreach (StationBlockLift lift in lifts)
            {
                StationBlockInfo lastBlock = lift.Blocks.LastOrDefault();
                if (lastBlock == null) continue;

                StationBlockInfo bottomBlock = lastBlock.BottomBlock;
                while (bottomBlock?.Type.Kind == StoryStationBlockKind.LIFT)
                {
                    lift.AddFloorBlock(bottomBlock);
                    bottomBlock = bottomBlock.BottomBlock;
                }
            }

            // Loaded stations start with no build state.
            BuildState = null;
        }

        /// <summary>
        /// Blocks are disposed by walking from RootBlock, so any block not reachable from the root
        /// is not disposed here.
        /// </summary>
        public void DestroyAll()
        {
            allObjectInfo.Clear();
            allBlockInfo.Clear();
            RootBlock?.EachBlock((info, step, distance) => info.Dispose());
            lifts.Clear();
        }

        /// <summary>
        /// Returns the nearest non-destructed block, measured from its FloorCenter. A maxDistance
        /// axis at or below 0.01, as with the default zero vector, applies no limit on that axis;
        /// for example maxDistance (0, 2) skips blocks more than 2 units away vertically but
        /// accepts any horizontal gap.
        /// </summary>
        public bool TryFindNearBlockByPosition(Vector2 position, out StationBlockInfo blockInfo,
            Vector2 maxDistance = default)
        {
            blockInfo = null;
            float minDistance = 0f;
            foreach (StationBlockInfo info in allBlockInfo.Values)
            {
                if (info.State == StationBlockState.DESTRUCTED) continue;

                Vector3 center = info.View.FloorCenter.transform.position;
                float distanceY = Mathf.Abs(center.y - position.y);
                float distanceX = Mathf.Abs(center.x - position.x);
                if (maxDistance.y > 0.01f && distanceY > maxDistance.y) continue;
                if (maxDistance.x > 0.01f && distanceX > maxDistance.x) continue;

                // center is a Vector3 turned into a Vector2 here, so its z is ignored.
                float distance = Vector2.Distance(center, position);
                // The first candidate always sets minDistance, since 0 is only a placeholder.
                if (blockInfo == null || distance < minDistance)
                {
                    blockInfo = info;
                    minDistance = distance;
                }
            }

            return blockInfo != null;
        }

        /// <summary>
        /// Returns the first live block whose view contains the point, in the dictionary's
        /// enumeration order.
        /// </summary>
        public bool TryFindBlockByPosition(Vector2 position, out StationBlockInfo blockInfo)
        {
            foreach (StationBlockInfo info in allBlockInfo.Values)
                if (info.State != StationBlockState.DESTRUCTED && info.IsPointInsideView(position))
                {
                    blockInfo = info;
                    return true;
                }

            blockInfo = null;
            return false;
        }

        /// <summary>
        /// Returns the right connector of the first corridor or lift block the walk reaches that
        /// has one, or null if none does.
        /// </summary>
        public GameObject FindBuildConnectorExample()
        {
            GameObject connector = null;
            RootBlock.EachApplyBlock((info, step, distance) =>
            {
                // Unity objects turn false when missing or destroyed; the !connector check keeps
                // the first match, and returning false reports it to EachApplyBlock.
                if (!connector &&
                    (info.Type.Kind == StoryStationBlockKind.CORRIDOR ||
                     info.Type.Kind == StoryStationBlockKind.LIFT) &&
                    info.View.ConnectorRight)
                {
                    connector = info.View.ConnectorRight;
                    return false;
                }

                return true;
            });
            return connector;
        }

        /// <summary>
        /// A passenger's trip through one lift, with callbacks the lift fires as the passenger
        /// enters, rides and leaves.
        /// </summary>
        public class StationBlockLiftRequest
        {
            public GamePersonaVisit owner;

            // определяется при обработки и присваивании этого запроса
            public int currentFloor;

            // определяется при создании, и может изменяется при маневре в шахте
            public int targetFloor;

            /// <summary>
            /// Called with the floor's block (or null) and a done action; the callee must invoke
            /// that action when entering ends, since it takes the request out of the lift's
            /// entering list.
            /// </summary>
            public Action<StationBlockInfo, Action> onComeIn;

            public Action<StationBlockInfo> onInside;

            public Action<StationBlockInfo> onComeOut;

            public Action<StationBlockInfo> onOutside;

            /// <summary>
            /// Set by CloseDoor once onInside has fired for this request.
            /// </summary>
            internal bool insideFired;

            /// <summary>
            /// True when the target floor number is greater than the current one; Fill and Request
            /// compare it with the lift's targetDown.
            /// </summary>
            public bool down => currentFloor < targetFloor;
        }

        public partial class StationBlockLift : ILoadableData<GameSpaceStationData.StationBlockLiftData>
        {
            private readonly List<StationBlockInfo> blocks = new(); // от нижнего блока лифта до верхнего

            /// <summary>
            /// Requests that have boarded and ride to their targetFloor; Fill takes them out when
            /// the lift reaches it.
            /// </summary>
            private readonly List<StationBlockLiftRequest> fillingRequests = new(100); // для тех кто уже внутри

            /// <summary>
            /// A subset of fillingRequests still playing their enter step; OpenDoor skips them when
            /// firing onOutside. Not readonly because ConnectToBottom shares the list instance
            /// between two lifts.
            /// </summary>
            private List<StationBlockLiftRequest>
                nowFillingRequests = new(100); // для тех кто уже заходит и открывается

            /// <summary>
            /// Waiting requests, matched by their currentFloor; Request refuses a second one from
            /// the same owner.
            /// </summary>
            private readonly List<StationBlockLiftRequest> requests = new(150); // для тех кто еще снаружи

            private StationBlockLiftState state;

            private int currentFloor;

            private GameDate prevDate;

            private int fillTickLeft;

            private int summaryFillTickLeft;

            private int movingTickLeft;

            /// <summary>
            /// Starts at -1, meaning no target yet.
            /// </summary>
            private int targetFloor = -1;

            // реализация маневренности шахты (движения вверх-вниз вызванные новыми запросами)
            private readonly List<StationBlockLiftRequest> tmpNewFillingRequests = new(100);
            private readonly List<StationBlockLiftRequest> tmpNewRequests = new(100);
            private readonly List<StationBlockLiftRequest> tmpNewProcessingRequests = new(100);
            private readonly List<StationBlockLiftRequest> tmpRequests = new(150);
            private readonly List<StationBlockLiftRequest> tmpFillingRequests = new(50);

            public StationBlockLift()
            {
            }

            public StationBlockLift(StationBlockInfo blockInfo)
            {
                AddFloorBlock(blockInfo);
            }

            /// <summary>
            /// Floor is taken from the first block added and changes only through RemoveFloorBlock,
            /// which shifts it by one when index 0 is removed.
            /// </summary>
            public int Floor { get; set; } // при создании - первый верхний этаж, при присоединении блоков, Floor может изменяться

            /// <summary>
            /// Last floor number served; Floor 3 with 4 blocks gives 3 + 4 - 1 = 6.
            /// </summary>
            public int EndFloor => Floor + FloorAmount - 1;

            public IReadOnlyList<StationBlockInfo> Blocks => blocks;

            /// <summary>
            /// Write-only; passes the value to every block door that exists.
            /// </summary>
            public float TimeScale
            {
                set
                {
                    foreach (StationBlockInfo block in blocks)
                        if (block.View && block.View.LiftDoor)
                            block.View.LiftDoor.TimeScale = value;
                }
            }

            public int FloorAmount => blocks.Count;
            /// <summary>
            /// Counts distinct pickup floors among waiting requests; RequestToFloorAmount counts
            /// distinct target floors.
            /// </summary>
            public int RequestFromFloorAmount => requests.Select(it => it.currentFloor).Distinct().Count();
            public int RequestToFloorAmount => requests.Select(it => it.targetFloor).Distinct().Count();

            public int CurrentFloor => currentFloor;

            public int TargetFloor => targetFloor;

            /// <summary>
            /// Same relation as StationBlockLiftRequest.down, applied to the lift's own floors.
            /// </summary>
            private bool targetDown => targetFloor > currentFloor;

            public bool HasFloorBlock(StationBlockInfo blockInfo) => blocks.IndexOf(blockInfo) >= 0;

            /// <summary>
            /// With three blocks only index 1 is in the middle; with one or two blocks no block is.
            /// </summary>
            public bool IsFloorBlockInMiddle(StationBlockInfo blockInfo)
            {
                int index = blocks.IndexOf(blockInfo);
                if (index < 0) return false; // не существует в шахте
                if (index == 0) return false; // нижний
                if (blocks.Count <= 2) return false; // если всего два этажа, то такой блок не может быть "в середине"
                if (index == blocks.Count - 1) return false; // верхний
                return true;
            }

            /// <summary>
            /// Refuses middle blocks, which need Split instead. After removing an end block it
            /// clamps the lift target and every waiting or riding request target into
            /// Floor..EndFloor; for example Floor 3 with 4 blocks spans 3..6, and removing the last
            /// block makes a target of 6 become 5.
            /// </summary>
            public bool RemoveFloorBlock(StationBlockInfo blockInfo)
            {
                // когда лифт больше двух этажей, то нельзя удалить блок в середине цепочки
                if (IsFloorBlockInMiddle(blockInfo)) return false;

                int idx = blocks.IndexOf(blockInfo);
                if (idx >= 0)
                {
                    blocks.RemoveAt(idx);
                    if (idx == 0)
                    {
                        // когда удаленный блок был нижним, то этаж надо сдвинуть
                        Floor += 1;
                    }

                    // корректируем этажи, если они не не попадают в диапазон
                    if (targetFloor > EndFloor) targetFloor = EndFloor;
                    if (targetFloor < Floor) targetFloor = Floor;

                    foreach (StationBlockLiftRequest request in requests)
                    {
                        if (request.targetFloor < Floor) request.targetFloor = Floor;
                        if (request.targetFloor > EndFloor) request.targetFloor = EndFloor;
                    }

                    foreach (StationBlockLiftRequest request in fillingRequests)
                    {
                        if (request.targetFloor < Floor) request.targetFloor = Floor;
                        if (request.targetFloor > EndFloor) request.targetFloor = EndFloor;
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Cuts the shaft at a middle block: blocks after it go to bottomLift, blocks before it
            /// to topLift. Each waiting or riding request is moved to the part holding its
            /// currentFloor, and if its target lies in the other part it is clamped to that part's
            /// end in its direction. If removedBlock is not a middle block, the result is the empty
            /// new topLift and a null bottom.
            /// </summary>
            public (StationBlockLift top, StationBlockLift bottom) Split(StationBlockInfo removedBlock)
            {
                var topLift = new StationBlockLift();
                var bottomLift = new StationBlockLift();

                // A floor number at or above bottomLift.Floor belongs to bottomLift.
                StationBlockLift SelectLift(int floor)
                {
                    if (floor >= bottomLift.Floor) return bottomLift;
                    else return topLift;
                }

                int removedIndex = blocks.IndexOf(removedBlock);
                if (removedIndex == -1) return (topLift, default);
                if (removedIndex == 0) return (topLift, default); // невозможно
                if (blocks.Count <= 2) return (topLift, default); // лифт с двух этажей невозможен
                if (removedIndex == blocks.Count - 1) return (topLift, default);

                for (int i = removedIndex + 1; i < blocks.Count; i++) bottomLift.AddFloorBlock(blocks[i]);
                for (int i = 0; i < removedIndex; i++) topLift.AddFloorBlock(blocks[i]);

                foreach (StationBlockLiftRequest request in requests)
                {
                    var currActualLift = SelectLift(request.currentFloor);
                    var targetActualLift = SelectLift(request.targetFloor);
                    if (targetActualLift != currActualLift)
                        request.targetFloor = request.down ? currActualLift.EndFloor : currActualLift.Floor;
                    currActualLift.requests.Add(request);
                }

                foreach (StationBlockLiftRequest request in fillingRequests)
                {
                    var currActualLift = SelectLift(request.currentFloor);
                    var targetActualLift = SelectLift(request.targetFloor);
                    if (targetActualLift != currActualLift)
                        request.targetFloor = request.down ? currActualLift.EndFloor : currActualLift.Floor;
                    currActualLift.fillingRequests.Add(request);
                }

                // Only the part holding the car gets its floor, state and a target clamped into
                // its range; the other part keeps its defaults.
                var currLift = SelectLift(CurrentFloor);
                currLift.currentFloor = CurrentFloor;
                currLift.targetFloor = TargetFloor > currLift.EndFloor ? currLift.EndFloor :
                    TargetFloor < currLift.Floor ? currLift.Floor : TargetFloor;
                currLift.state = state;

                return (topLift, bottomLift);
            }

            /// <summary>
            /// Appends the bottom lift's blocks and all three request lists to this lift. If this
            /// lift is EMPTY it takes over the bottom lift's floor, target and state.
            /// </summary>
            public void ConnectToBottom(StationBlockLift bottomLift)
            {
                if (bottomLift == null) return;

                foreach (StationBlockInfo info in bottomLift.Blocks) AddFloorBlock(info);

                foreach (StationBlockLiftRequest request in bottomLift.fillingRequests) fillingRequests.Add(request);
                foreach (StationBlockLiftRequest request in bottomLift.nowFillingRequests) nowFillingRequests.Add(request);
                foreach (StationBlockLiftRequest request in bottomLift.requests) requests.Add(request);

                if (state == StationBlockLiftState.EMPTY)
                {
                    currentFloor = bottomLift.currentFloor;
                    targetFloor = bottomLift.targetFloor;
                    state = bottomLift.state;
                }

                // Fill's enter callbacks read nowFillingRequests through the lift when they run,
                // so sharing the list lets the bottom lift's pending callbacks remove entries from
                // the merged list.
                bottomLift.nowFillingRequests = nowFillingRequests;
            }

            /// <summary>
            /// Throws on a duplicate block. The list is re-sorted by floor after each add, and the
            /// car is raised to Floor if it stood below it.
            /// </summary>
            public void AddFloorBlock(StationBlockInfo blockInfo)
            {
                if (HasFloorBlock(blockInfo)) throw new Exception("Block already exists");

                if (blocks.Count == 0) Floor = blockInfo.Floor;
                blocks.Add(blockInfo);
                blocks.Sort((a, b) => a.Floor.CompareTo(b.Floor));

                if (currentFloor < Floor) currentFloor = Floor;
            }

            /// <summary>
            /// Deleting is refused only while the car is at that block's floor and filling or
            /// moving.
            /// </summary>
            public bool IsCanDeleteNow(StationBlockInfo blockInfo)
            {
                if (CurrentFloor == blockInfo.Floor)
                    if (state == StationBlockLiftState.FILLING || state == StationBlockLiftState.MOVING)
                        return false;
                return true;
            }

            /// <summary>
            /// When the car already stands at the caller's floor, fewer than 20 riders boarded from
            /// that floor, the lift is not full and the direction matches the lift's, fillTickLeft
            /// is reset to zero.
            /// </summary>
            public void Request(StationBlockLiftRequest request)
            {
                if (requests.Any(it => it.owner == request.owner))
                    throw new Exception(
                        $"Request for {request.owner} already exists in Lift (floor = {Floor}, offset = {blocks[0].Offset})");

                if (currentFloor == request.currentFloor)
                {
                    // если считаем, что лифт уже был вызван на этаж этого запроса
                    int counter = 0;
                    foreach (StationBlockLiftRequest liftRequest in fillingRequests)
                        if (liftRequest.currentFloor == request.currentFloor)
                            counter++;
                    if (counter < 20 && !IsFull() && request.down == targetDown)
                    {
                        // в одном запросе 20 человек, движущихся в одном направлении
                        // запускам лифт досрочно, потому что появился человек
                        fillTickLeft = 0;
                    }
                }

                requests.Add(request);
            }

            private void OpenDoor(Action onDone = null)
            {
                OpenDoor(currentFloor, onDone);
            }

            /// <summary>
            /// Opens the door on liftFloor and closes every other block door. When that door is
            /// still closed, or the block has no door, riders not still entering get onOutside
            /// first; without a door onDone runs at once, and if no block has that floor onDone
            /// still runs so callers never wait forever.
            /// </summary>
            private void OpenDoor(int liftFloor, Action onDone = null)
            {
                bool called = false;
                foreach (StationBlockInfo block in blocks)
                    if (block.Floor == liftFloor)
                    {
                        if (block.View.LiftDoor) // находим ей подходящий виз элемент
                        {
                            if (!block.View.LiftDoor.IsOpened) // стартуем анимацию перехода
                                foreach (StationBlockLiftRequest liftRequest in
                                         fillingRequests.Where(fillingRequest =>
                                             !nowFillingRequests.Contains(fillingRequest)))
                                    liftRequest.onOutside?.Invoke(block);

                            block.View.LiftDoor.Open(onDone);
                        }
                        else
                        {
                            foreach (StationBlockLiftRequest liftRequest in
                                     fillingRequests.Where(fillingRequest =>
                                         !nowFillingRequests.Contains(fillingRequest)))
                                liftRequest.onOutside?.Invoke(block);
                            onDone?.Invoke();
                        }

                        called = true;
                    }
                    else
                    {
                        if (block.View.LiftDoor) // блок не на этом этаже, и он закроет дверь
                            block.View.LiftDoor.Close();
                    }

                if (!called) onDone?.Invoke();
            }

            private void CloseDoor(Action onDone = null)
            {
                CloseDoor(currentFloor, onDone);
            }

            /// <summary>
            /// Closes all doors; once the door on liftFloor finishes closing, every rider gets
            /// onInside and insideFired is set before onDone. A block without a door, or no block
            /// on that floor, calls onDone at once.
            /// </summary>
            private void CloseDoor(int liftFloor, Action onDone = null)
            {
                bool called = false;
                foreach (StationBlockInfo block in blocks)
                    if (block.Floor == liftFloor)
                    {
                        if (block.View.LiftDoor) // находим ей подходящий виз элемент
                            block.View.LiftDoor.Close(() =>
                            {
                                fillingRequests.ForEach(request =>
                                {
                                    request.onInside?.Invoke(block);
                                    request.insideFired = true;
                                });
                                onDone?.Invoke();
                            });
                        else
                            onDone?.Invoke();

                        called = true;
                    }
                    else
                    {
                        if (block.View.LiftDoor) // блок не на этом этаже, и он закроет дверь
                            block.View.LiftDoor.Close();
                    }

                if (!called) onDone?.Invoke();
            }

            /// <summary>
            /// Capacity is 15 riders per block; a 3-block shaft holds 45, so the 45th rider makes
            /// it full.
            /// </summary>
            private bool IsFull(int additionalPassengers = 0)
            {
                return fillingRequests.Count + additionalPassengers >= (FloorAmount * 15);
            }

            /// <summary>
            /// Boards and unloads at the car's current floor; the two stages run in order, and
            /// either one sets state to FILLING.
            /// </summary>
            private void Fill(GameUniverse gameUniverse)
            {
                // Maps the floor number to a block index; Floor 4 with the car at 6 gives index 2,
                // and an index out of range gives null.
                var actualFloorIndex = currentFloor - Floor;
                StationBlockInfo block = actualFloorIndex >= 0 && actualFloorIndex < blocks.Count
                    ? blocks[actualFloorIndex]
                    : null;

                // An empty car also takes requests going against targetDown, so a stopped lift can
                // pick a new direction.
                bool liftEmpty = fillingRequests.Count == 0;
                if (!IsFull() && requests.Any(request =>
                        request.currentFloor == currentFloor &&
                        (request.down == targetDown || liftEmpty)))
                {
                    state = StationBlockLiftState.FILLING;

                    tmpNewRequests.Clear();
                    tmpNewFillingRequests.Clear();

                    bool isFirst = true;
                    tmpRequests.Clear();
                    tmpRequests.AddRange(requests);
                    foreach (StationBlockLiftRequest request in tmpRequests)
                    {
                        Execution.RunSafe(() =>
                        {
                            if (request.currentFloor == currentFloor &&
                                (request.down == targetDown || liftEmpty))
                            {
                                // The first boarder of an empty car sets the target; later ones
                                // can only push it further in the travel direction, then it is
                                // clamped into Floor..EndFloor.
                                if (liftEmpty & isFirst)
                                    targetFloor = request.targetFloor;
                                else if (targetDown && request.targetFloor > targetFloor)
                                    targetFloor = request.targetFloor;
                                else if (!targetDown && request.targetFloor < targetFloor)
                                    targetFloor = request.targetFloor;

                                if (targetFloor > EndFloor) targetFloor = EndFloor;
                                if (targetFloor < Floor) targetFloor = Floor;


                                tmpNewFillingRequests.Add(request);

                                // The request stays in nowFillingRequests until its onComeIn done
                                // action runs.
                                nowFillingRequests.Add(request);
                                if (block != null)
                                    OpenDoor(() =>
                                    {
                                        request.onComeIn?.Invoke(block, () =>
                                        {
                                            nowFillingRequests.Remove(request);
                                        });
                                    });
                                else
                                    request.onComeIn?.Invoke(null, () => { nowFillingRequests.Remove(request); });

                                isFirst = false;
                            }
                            else
                            {
                                tmpNewRequests.Add(request);
                            }
                        });

                        // requests is rebuilt from tmpNewRequests after each request, so it ends
                        // holding only the requests not boarded; the loop reads the tmpRequests
                        // snapshot.
                        requests.Clear();
                        foreach (StationBlockLiftRequest newRequest in tmpNewRequests) requests.Add(newRequest);
                    }

                    // Boarders join fillingRequests only after the loop, so the stage below can
                    // unload them at once if their target is this floor.
                    foreach (StationBlockLiftRequest request in tmpNewFillingRequests) fillingRequests.Add(request);
                }

                if (fillingRequests.Any(request => request.targetFloor == currentFloor))
                {
                    state = StationBlockLiftState.FILLING;

                    tmpNewProcessingRequests.Clear();

                    tmpFillingRequests.Clear();
                    tmpFillingRequests.AddRange(fillingRequests);
                    // Riders whose target is this floor get onComeOut after the door opens; the
                    // rest are collected and become the new fillingRequests.
                    foreach (StationBlockLiftRequest processingRequest in tmpFillingRequests)
                        Execution.RunSafe(() =>
                        {
                            if (processingRequest.targetFloor == currentFloor)
                                OpenDoor(() => { processingRequest.onComeOut?.Invoke(block); });
                            else
                                tmpNewProcessingRequests.Add(processingRequest);
                        });

                    fillingRequests.Clear();
                    foreach (StationBlockLiftRequest processingRequest in tmpNewProcessingRequests)
                        fillingRequests.Add(processingRequest);
                }
            }
        }
    }
}
