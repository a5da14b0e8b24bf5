/*
 * Places station objects into a block, looks up its visits, and walks the grid of neighbouring
 * blocks for this partial StationBlockInfo. Grid-placed objects are stored both in Objects and in
 * a per-place-kind occupancy grid, which is created lazily by FetchObjectViewGrid. FREE objects
 * live only in Objects. After each add, move or remove, the block refreshes accessibility and,
 * when a GameSpaceStation is resolvable through Dependency, registers or unregisters the object
 * and raises the matching event. Neighbour queries all go through FindNearBlockItems, which walks
 * the adjacency links once and caches the result sorted by accumulated distance.
 */
using System;
using Behaviour;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using UnityEngine_Rect = UnityEngine.Rect;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Support;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Game
{
    public partial class GameSpaceStation
    {
        public partial class StationBlockInfo : IInspectable, ICameraMoveable, IToRichText
        {
            /// <summary>
            /// Narrows FindVisits to visits whose Session is activated; the query stays lazy and is
            /// re-evaluated on each enumeration.
            /// </summary>
            private IEnumerable<GamePersonaVisit> FindAllSessionVisits() => FindVisits().Where(visit => visit.Session.Activated);

            /// <summary>
            /// Counts a visit only when it is non-null, in the ON_STATION state and not free. A
            /// null entry fails the first Where because null?.State never equals ON_STATION, so the
            /// second Where never dereferences null.
            /// </summary>
            public IEnumerable<GamePersonaVisit> FindVisits()
            {
                return _visits.Count > 0
                    ? _visits
                        .Where(visit => visit?.State == GamePersonaVisitState.ON_STATION)
                        .Where(visit => !visit.IsFree)
                    : Enumerable.Empty<GamePersonaVisit>();
            }

            /// <summary>
            /// Applies the same filter as FindVisits without a LINQ iterator, appending to the
            /// caller's list. The list is not cleared first, so repeated calls accumulate entries.
            /// </summary>
            public void ExtractVisits(IList<GamePersonaVisit> outVisits)
            {
                var count = _visits.Count;

                if(count <= 0)
                    return;

                for(var i = 0; i < count; i++)
                {
                    var visit = _visits[i];
                    
                    // The null test comes first so that State and IsFree are only read on real
                    // visits.
                    if(visit == null || visit.State != GamePersonaVisitState.ON_STATION || visit.IsFree)
                        continue;
                    
                    outVisits.Add(visit);
                }
            }

            /// <summary>
            /// Counts only visits that pass the FindVisits filter and also have IsVisitor set.
            /// </summary>
            public int GetVisitorCount()
            {
                if(_visits == null || _visits.Count == 0)
                    return 0;

                var count = 0;
                
                for(var i = 0; i < _visits.Count; i++)
                {
                    var visit = _visits[i];
                    
                    // For a null visit, visit?.State is null and so differs from ON_STATION. The
                    // || then short-circuits before IsFree is read.
                    if(visit?.State != GamePersonaVisitState.ON_STATION || visit.IsFree)
                        continue;
                    if (visit.IsVisitor)
                        count++;
                }

                return count;
            }

            /// <summary>
            /// Sums ThinkCount over the on-station, non-free visits. For example, two such visits
            /// with ThinkCount 2 and 3 plus one free visit give 5.
            /// </summary>
            public int GetVisitThinkCount()
            {
                if(_visits == null || _visits.Count == 0)
                    return 0;

                var count = 0;
                
                for(var i = 0; i < _visits.Count; i++)
                {
                    var visit = _visits[i];
                    
                    if(visit?.State != GamePersonaVisitState.ON_STATION || visit.IsFree)
                        continue;
                    
                    count += visit.ThinkCount;
                }

                return count;
            }

            /// <summary>
            /// Lists this block's visits first, then the visits of every block from
            /// FindNearBlockItems in their distance order.
            /// </summary>
            public IEnumerable<GamePersonaVisit> FindNearVisits() =>
                FindVisits().Concat(FindNearBlockItems().SelectMany(item => item.BlockInfo.FindVisits()));

            /// <summary>
            /// A null predicate counts every visit that FindVisits yields.
            /// </summary>
            public int FindVisitCount(System.Func<GamePersonaVisit, bool> apply = null) =>
                FindVisits().Count(visit => apply == null || apply(visit));

            /// <summary>
            /// Each place kind gets its own occupancy grid, sized from Pattern.ViewGrid on first
            /// request and then reused. Objects of different place kinds therefore never collide
            /// with each other.
            /// </summary>
            private GridValue<StationObjectInfo> FetchObjectViewGrid(StoryStationObject.PlaceKindVariant placeKind)
            {
                if(objectViewGrids.TryGetValue(placeKind, out var grid))
                    return grid;

                return objectViewGrids[placeKind] = new GridValue<StationObjectInfo>(Pattern.ViewGrid);
            }

            /// <summary>
            /// Uses the object's first place kind, so StoryStationObject.PlaceKinds must hold at
            /// least one entry.
            /// </summary>
            private UnityEngine.Vector2Int? FindFreePositionFor(StoryStationObject stationObject,
                HorizontalPositionKind xPosition = HorizontalPositionKind.LEFT)
            {
                return FindFreePositionFor(stationObject, stationObject.PlaceKinds[0], xPosition);
            }

            /// <summary>
            /// Returns null when the place-kind grid has no room for the object's view grid.
            /// Callers treat null as "cannot place".
            /// </summary>
            private UnityEngine.Vector2Int? FindFreePositionFor(StoryStationObject stationObject,
                StoryStationObject.PlaceKindVariant placeKind, HorizontalPositionKind xPosition = HorizontalPositionKind.LEFT)
            {
                var objectViewGrid = stationObject.ViewGrid;
                var grid = FetchObjectViewGrid(placeKind);
                var placeGrid = Pattern.GetPlaceGrid(placeKind);

                // WALL objects are anchored to the bottom of the free area and CEILING objects to
                // the top. Every other kind passes NONE, leaving vertical alignment to
                // GridValue.FindFreePosition.
                var verticalPositionKind = placeKind switch
                {
                    StoryStationObject.PlaceKindVariant.WALL => VerticalPositionKind.BOTTOM,
                    StoryStationObject.PlaceKindVariant.CEILING => VerticalPositionKind.TOP,
                    _ => VerticalPositionKind.NONE,
                };

                return grid.FindFreePosition(
                    placeGrid,
                    objectViewGrid,
                    verticalPositionKind,
                    xPosition);
            }

            public bool CanAddObject(StoryStationObject stationObject, UnityEngine.Vector2Int position) =>
                CanAddObject(stationObject, position, stationObject.PlaceKinds[0]);

            /// <summary>
            /// Placement needs three things: the block must be WORKING unless anyState is set, the
            /// pattern must allow this place kind at the position, and every cell the object covers
            /// must be free in that kind's grid.
            /// </summary>
            public bool CanAddObject(StoryStationObject stationObject, UnityEngine.Vector2Int position,
                StoryStationObject.PlaceKindVariant placeKind, bool anyState = false)
            {
                if(State != StationBlockState.WORKING && !anyState)
                    return false;

                var grid = FetchObjectViewGrid(placeKind);

                if(!Pattern.CanPlaced(placeKind, position, stationObject.ViewGrid))
                    return false;
                
                if(!grid.IsFree(position, stationObject.ViewGrid))
                    return false;

                return true;
            }

            /// <summary>
            /// A custom position is shifted by the place grid's offset for the first place kind. A
            /// searched position already comes from the place grid, so it is not shifted. Either
            /// way Offset is added afterwards. For example, CustomPosition (2,0), place-grid offset
            /// (1,1) and Offset (0,1) give (3,2). Returns null when no position is found or when
            /// the final position is rejected.
            /// </summary>
            public StationObjectInfo AddObject(StoryStationObjectInitial stationObjectInitial)
            {
                var launchPosition = 
                    stationObjectInitial.CustomPositionEnabled 
                        ? stationObjectInitial.CustomPosition + Pattern.GetPlaceGrid(stationObjectInitial.StationObject.PlaceKinds[0]).offset
                        : FindFreePositionFor(stationObjectInitial.StationObject, stationObjectInitial.XPositionKind);

                if(launchPosition != null)
                {
                    return AddObject(
                        stationObjectInitial.StationObject, 
                        launchPosition.Value + stationObjectInitial.Offset);
                }

                return null;
            }

            public StationObjectInfo AddObject(StoryStationObject stationObject, UnityEngine.Vector2Int position) 
                => AddObject(stationObject, position, stationObject.PlaceKinds[0]);

            /// <summary>
            /// Reinserts an existing StationObjectInfo at its stored position without creating a
            /// new one. It passes anyState so the block's state does not block it. Unlike
            /// AddObject, it does not refresh accessibility or notify the station.
            /// </summary>
            private bool RegisterObject(StationObjectInfo objectInfo)
            {
                // FREE objects occupy no grid cells, so they are only added to Objects.
                if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE)
                {
                    Objects.Add(objectInfo);
                    
                    return true;
                }
                
                if (CanAddObject(objectInfo.Type, objectInfo.ViewPosition, objectInfo.ViewPlaceKind, true))
                {
                    var grid = FetchObjectViewGrid(objectInfo.ViewPlaceKind);
                    
                    Objects.Add(objectInfo);
                    grid.Put(objectInfo.ViewPosition, objectInfo.Type.ViewGrid, objectInfo);
                    
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Rejected placements are logged and return null without side effects.
            /// </summary>
            private StationObjectInfo AddObject(StoryStationObject stationObject, UnityEngine.Vector2Int position, StoryStationObject.PlaceKindVariant placeKind)
            {
                if(!CanAddObject(stationObject, position, placeKind))
                {
                    Debug.LogWarning($"Cannot placed object {stationObject} to {position}, this position is not free or invalid position for the {placeKind} place");
                    return null;
                }
                
                EditorDebug.Log($"Insert object {stationObject.name} to {position}, place = {placeKind}, in block = {Type.name}");
                
                var grid = FetchObjectViewGrid(placeKind);
                
                var objectInfo = new StationObjectInfo(this, stationObject, placeKind, position)
                {
                    TimeScale = timeScale
                };

                // The object goes into Objects and the grid before RefreshAccessible runs, so the
                // refresh already accounts for it.
                Objects.Add(objectInfo);
                grid.Put(position, stationObject.ViewGrid, objectInfo);
                
                RefreshAccessible();

                // Station-level registration and the OnNewObject event happen only when a
                // GameSpaceStation is resolvable. The event receives this block, not the new
                // object.
                if (Dependency.TryGet(out GameSpaceStation spaceStation))
                {
                    spaceStation.RegisterObject(objectInfo);
                    spaceStation.OnNewObject?.Invoke(this);
                }

                return objectInfo;
            }

            /// <summary>
            /// Iterates the object's own Block rather than this block, and compares by DistanceTo
            /// in pixels. The object itself is excluded.
            /// </summary>
            public ISet<StationObjectInfo> FindNeighborAllObjects(StationObjectInfo objectInfo, int maxDistanceInPixels)
            {
                var neighbors = new HashSet<StationObjectInfo>();
                
                foreach (var stationObjectInfo in objectInfo.Block.Objects)
                {
                    if (stationObjectInfo != objectInfo && objectInfo.DistanceTo(stationObjectInfo) <= maxDistanceInPixels)
                    {
                        neighbors.Add(stationObjectInfo);
                    }
                }

                return neighbors;
            }

            /// <summary>
            /// Scans only the row of the object's ViewPosition, in the grid of its place kind, up
            /// to maxDistance cells on each side. The right-hand scan starts just past the object's
            /// width. For an object at x=3 with 2 columns and maxDistance 2, it checks columns 5
            /// and 6 on the right and 2 and 1 on the left. A wide neighbour hit in several cells is
            /// stored once because the result is a HashSet.
            /// </summary>
            public ISet<StationObjectInfo> FindNeighborObjects(StationObjectInfo objectInfo, int maxDistance)
            {
                var neighbors = new HashSet<StationObjectInfo>();
                var grid = FetchObjectViewGrid(objectInfo.ViewPlaceKind);
                var pos = objectInfo.ViewPosition;
                
                var distance = 0;
                for (var i = pos.x + objectInfo.Type.ViewGrid.columns; i < grid.Columns; i++)
                {
                    if (distance >= maxDistance)
                    {
                        break;
                    }
                    
                    var currentObjectInfo = grid.Get(new UnityEngine.Vector2Int(i, pos.y));
                    if (currentObjectInfo != null)
                    {
                        neighbors.Add(currentObjectInfo);
                    }

                    distance++;
                }

                distance = 0;
                // The left-hand scan stops at column 0 even if fewer than maxDistance cells were
                // checked.
                for (var i = pos.x - 1; i >= 0; i--)
                {
                    if (distance >= maxDistance)
                    {
                        break;
                    }
                    
                    var currentObjectInfo = grid.Get(new UnityEngine.Vector2Int(i, pos.y));
                    if (currentObjectInfo != null)
                    {
                        neighbors.Add(currentObjectInfo);
                    }

                    distance++;
                }

                return neighbors;
            }

            /// <summary>
            /// The object is first removed from whichever block holds it, without disposing it.
            /// When it moves within the same block, this frees its own cells before the
            /// CanAddObject check. If the check fails, the method returns and the object stays out
            /// of its previous block.
            /// </summary>
            public void MoveObject(StationObjectInfo objectInfo, UnityEngine.Vector2Int position, StoryStationObject.PlaceKindVariant placeKind)
            {
                objectInfo.Block?.RemoveObject(objectInfo, withoutDispose: true);
                
                if(!CanAddObject(objectInfo.Type, position, placeKind))
                {
                    EditorDebug.Log($"Cannot placed object {objectInfo.Type} to {position}, this position is not free or invalid position for the {placeKind} place");
                    return;
                }
                
                var grid = FetchObjectViewGrid(placeKind);
                
                Objects.Add(objectInfo);
                grid.Put(position, objectInfo.Type.ViewGrid, objectInfo);
                
                // EndMoving is called after the grid and Objects already hold the object at its
                // new position and place kind.
                objectInfo.EndMoving(this, position, placeKind);
                
                RefreshAccessible();

                if (Dependency.TryGet(out GameSpaceStation spaceStation))
                {
                    spaceStation.RegisterObject(objectInfo);
                    spaceStation.OnMoveObject?.Invoke(this);
                }
            }

            /// <summary>
            /// Creates a FREE object at the zero grid position, marked as placed in the HALL. No
            /// grid cells are taken and accessibility is not refreshed.
            /// </summary>
            public StationObjectInfo AddFreeObjectToHall(StoryStationObject stationObject)
            {
                var objectInfo = new StationObjectInfo(
                    this, 
                    stationObject, 
                    StoryStationObject.PlaceKindVariant.FREE, 
                    UnityEngine.Vector2Int.zero)
                { 
                    TimeScale = timeScale,
                    PlaceWhere = GameStationPlaceWhere.HALL
                };

                Objects.Add(objectInfo);
                
                if (Dependency.TryGet(out GameSpaceStation spaceStation))
                {
                    spaceStation.RegisterObject(objectInfo);
                    spaceStation.OnNewFreeObject?.Invoke(this);
                }
                
                return objectInfo;
            }
            
            /// <summary>
            /// Same as AddFreeObjectToHall, but the caller supplies the place and an optional world
            /// position. A null worldPosition is stored as is in CustomPosition.
            /// </summary>
            public StationObjectInfo AddFreeObject(StoryStationObject stationObject, Vector2? worldPosition, 
                GameStationPlaceWhere placeWhere = GameStationPlaceWhere.OBJECT)
            {
                var objectInfo = new StationObjectInfo(
                    this, 
                    stationObject, 
                    StoryStationObject.PlaceKindVariant.FREE, 
                    UnityEngine.Vector2Int.zero)
                { 
                    TimeScale = timeScale,
                    CustomPosition = worldPosition,
                    PlaceWhere = placeWhere,
                };

                Objects.Add(objectInfo);

                if (Dependency.TryGet(out GameSpaceStation spaceStation))
                {
                    spaceStation.RegisterObject(objectInfo);
                    spaceStation.OnNewFreeObject?.Invoke(this);
                }

                return objectInfo;
            }

            /// <summary>
            /// Returns false when the object is not in this block. With withoutDispose set, the
            /// object is detached but kept alive, which MoveObject relies on.
            /// </summary>
            public bool RemoveObject(StationObjectInfo stationObjectInfo, bool withoutDispose = false)
            {
                if (stationObjectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE)
                {
                    if (Objects.Remove(stationObjectInfo))
                    {
                        if (Dependency.TryGet(out GameSpaceStation stationSpace))
                        {
                            stationSpace.UnregisterObject(stationObjectInfo);
                        }

                        if (!withoutDispose)
                        {
                            stationObjectInfo.Dispose();
                        }

                        // Accessibility is refreshed after both FREE and grid removals, even
                        // though FREE objects never occupy cells.
                        RefreshAccessible();
                        return true;
                    }
                    
                    return false;
                }

                var grid = FetchObjectViewGrid(stationObjectInfo.ViewPlaceKind);

                // Both the grid and Objects must give the object up. If the grid removal fails,
                // Objects.Remove is not attempted because && short-circuits.
                if (grid.Remove(stationObjectInfo) && Objects.Remove(stationObjectInfo))
                {
                    if (Dependency.TryGet(out GameSpaceStation stationSpace))
                    {
                        stationSpace.UnregisterObject(stationObjectInfo);
                    }

                    if (!withoutDispose)
                    {
                        stationObjectInfo.Dispose();
                    }
                    
                    RefreshAccessible();
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Setting WORKING is what lets CanAddObject accept normal placements in this block.
            /// </summary>
            public void FinishBuild()
            {
                State = StationBlockState.WORKING;
                
                ClearCache();
            }

            /// <summary>
            /// Finds a route by recursive depth-first search over the four neighbour links. The
            /// path starts with this block and ends with otherBlock. If no route exists, the whole
            /// path list is cleared.
            /// </summary>
            [System.Obsolete("Use StationBlockAStarSearch")]
            public void BuildPathTo(StationBlockInfo otherBlock, List<StationBlockInfo> path,
                ISet<StationBlockInfo> navigated = null, bool traffic = false)
            {
                // A block asked to reach itself adds nothing to the path.
                if (otherBlock == this)
                {
                    return;
                }

                if (navigated == null)
                {
                    navigated = new HashSet<StationBlockInfo>();
                }

                // A block already visited on the current branch stops the recursion here, which
                // prevents cycles.
                if (!navigated.Add(this))
                    return;

                path.Add(this);

                // Direct neighbours are checked before any recursion, so an adjacent target ends
                // the search at once.
                if (TopBlock == otherBlock)
                {
                    path.Add(TopBlock);
                    return;
                }

                if (BottomBlock == otherBlock)
                {
                    path.Add(BottomBlock);
                    return;
                }

                if (LeftBlock == otherBlock)
                {
                    path.Add(LeftBlock);
                    return;
                }

                if (RightBlock == otherBlock)
                {
                    path.Add(RightBlock);
                    return;
                }

                var subPath = new List<StationBlockInfo>();

                // Each neighbour searches with its own copy of navigated. Sibling branches can
                // therefore revisit blocks, but one branch cannot loop back into itself. Among the
                // routes found, the one with the smallest StationBlockUtils.DistanceOf is kept.
                void SubNavigate(StationBlockInfo subBlock)
                {
                    if (subBlock == null || navigated.Contains(subBlock))
                        return;

                    var subNavigatePath = new List<StationBlockInfo>();
                    var subNavigatedBlocks = new HashSet<StationBlockInfo>(navigated);

                    subBlock.BuildPathTo(otherBlock, subNavigatePath, subNavigatedBlocks, traffic);

                    // if did not find sub block path
                    if (subNavigatePath.Count <= 0
                        || subPath.Count != 0
                        && StationBlockUtils.DistanceOf(subPath, traffic) <= StationBlockUtils.DistanceOf(subNavigatePath, traffic)
                    )
                        return;

                    subPath.Clear();
                    subPath.AddRange(subNavigatePath);
                }

                SubNavigate(TopBlock);
                SubNavigate(BottomBlock);
                SubNavigate(LeftBlock);
                SubNavigate(RightBlock);

                // With no sub-route, clearing the list tells the calling SubNavigate that this
                // branch failed.
                if (subPath.Count > 0)
                {
                    path.AddRange(subPath);
                }
                else
                {
                    path.Clear();
                }
            }

            /// <summary>
            /// Visits each reachable block once, in depth-first order Top, Right, Bottom, Left,
            /// sharing one navigated set. Step counts the hops and distance adds this block's
            /// Pattern.AIDistance per hop. For example, if this block's AIDistance is 10 and its
            /// top neighbour's is 5, the top block gets 10 and the block above it gets 15. A block
            /// keeps the values of the first path that reaches it, which need not be the shortest.
            /// </summary>
            private void _EachBlock(EachBlockHandle action, int step = 0, int distance = 0,
                ISet<StationBlockInfo> navigated = null)
            {
                if (action == null) throw new ArgumentNullException(nameof(action));

                if (navigated == null)
                {
                    navigated = new HashSet<StationBlockInfo>();
                }

                if (!navigated.Add(this))
                    return;

                // Blocks whose Type tests false are not passed to the action, but the walk still
                // continues through their neighbours.
                if(Type) 
                    action(this, step, distance);

                TopBlock?._EachBlock(action, step + 1, distance + Pattern.AIDistance, navigated);
                RightBlock?._EachBlock(action, step + 1, distance + Pattern.AIDistance, navigated);
                BottomBlock?._EachBlock(action, step + 1, distance + Pattern.AIDistance, navigated);
                LeftBlock?._EachBlock(action, step + 1, distance + Pattern.AIDistance, navigated);
            }

            /// <summary>
            /// Uses the cached, distance-sorted list instead of walking again, so the starting
            /// block itself comes first at step 0 when its Type is set.
            /// </summary>
            public void EachBlock(EachBlockHandle action)
            {
                if (action == null) throw new ArgumentNullException(nameof(action));

                foreach (var item in FindNearBlockItems())
                {
                    action(item.BlockInfo, item.Step, item.Distance);
                }
            }

            /// <summary>
            /// Stops at the first block for which the action returns false.
            /// </summary>
            public void EachApplyBlock(EacHBlockApplyHandle action)
            {
                if (action == null) throw new ArgumentNullException(nameof(action));

                foreach (var item in FindNearBlockItems())
                {
                    if (!action(item.BlockInfo, item.Step, item.Distance))
                        return;
                }
            }

            public IEnumerable<StationBlockInfo> FindNearBlocks() => FindNearBlockItems().Select(item => item.BlockInfo);
            
            /// <summary>
            /// Keeps only blocks that IsAccessibleFor accepts for this visit, preserving distance
            /// order.
            /// </summary>
            public IEnumerable<StationBlockInfo> FindNearBlocksFor(GamePersonaVisit visit) => FindNearBlocks().Where(info => info.IsAccessibleFor(visit));
            
            public IEnumerable<StationBlockInfoItem> FindNearBlockItemsFor(GamePersonaVisit visit) => FindNearBlockItems().Where(info => info.BlockInfo.IsAccessibleFor(visit));

            /// <summary>
            /// Chains this block's objects and then each near block's objects. The result is lazy,
            /// so object lists are read only when it is enumerated.
            /// </summary>
            public IEnumerable<StationObjectInfo> FindNearObjects()
            {
                var enumerable = Enumerable.Empty<StationObjectInfo>();
                
                enumerable = enumerable.Concat(Objects);
                
                foreach (var info in FindNearBlocks())
                {
                    enumerable = enumerable.Concat(info.Objects);
                }

                return enumerable;
            }

            public IEnumerable<StationObjectInfo> FindObjectsFor(GamePersonaVisit visit) =>
                Objects.Where(info => info.IsAccessibleFor(visit));

            /// <summary>
            /// Appends to outList without clearing it.
            /// </summary>
            public void ExtractFoundObjectsFor(IList<StationObjectInfo> outList, GamePersonaVisit visit)
            {
                foreach (var other in Objects)
                {
                    if (other.IsAccessibleFor(visit))
                        outList.Add(other);
                }
            }

            /// <summary>
            /// Own objects are included only if this block is accessible for the visit. Near blocks
            /// are filtered by the same test, and then each object is filtered individually. The
            /// lambdas capture visit, so accessibility is evaluated at enumeration time, not at
            /// call time.
            /// </summary>
            public IEnumerable<StationObjectInfo> FindNearObjectsFor(GamePersonaVisit visit)
            {
                var enumerable = Enumerable.Empty<StationObjectInfo>();

                if (IsAccessibleFor(visit))
                {
                    enumerable = enumerable.Concat(Objects.Where(info => info.IsAccessibleFor(visit)));
                }

                foreach (var item in FindNearBlockItemsFor(visit))
                {
                    enumerable = enumerable.Concat(item.BlockInfo.Objects.Where(info => info.IsAccessibleFor(visit)));
                }

                return enumerable;
            }

            /// <summary>
            /// An allocation-light version of FindNearObjectsFor that writes into outList. A null
            /// list makes it return silently.
            /// </summary>
            public void ExtractNearObjectsFor(GamePersonaVisit visit, IList<StationObjectInfo> outList)
            {
                if(outList == null)
                    return;
                
                if (IsAccessibleFor(visit))
                {
                    foreach (var info in Objects)
                    {
                        if(info.IsAccessibleFor(visit))
                        {
                            outList.Add(info);
                        }
                    }
                }

                foreach (var item in FindNearBlockItemsFor(visit))
                {
                    foreach (var subInfo in item.BlockInfo.Objects)
                    {
                        if(subInfo.IsAccessibleFor(visit))
                        {
                            outList.Add(subInfo);
                        }
                    }
                }
            }

            /// <summary>
            /// Own objects are tagged with step 0 and distance 0. Objects of other blocks inherit
            /// their block's step and distance.
            /// </summary>
            public IEnumerable<StationObjectInfoItem> FindNearObjectItemsFor(GamePersonaVisit visit)
            {
                var enumerable = Enumerable.Empty<StationObjectInfoItem>();

                if (IsAccessibleFor(visit))
                {
                    enumerable = enumerable.Concat(
                        Objects
                            .Where(info => info.IsAccessibleFor(visit))
                            .Select(info => new StationObjectInfoItem(info, 0, 0))
                    );
                }

                foreach (var item in FindNearBlockItemsFor(visit))
                {
                    enumerable = enumerable.Concat(
                        item.BlockInfo
                            .Objects
                            .Where(info => info.IsAccessibleFor(visit))
                            .Select(info => new StationObjectInfoItem(info, item.Step, item.Distance))
                    );
                }

                return enumerable;
            }

            /// <summary>
            /// Later calls return the same array for as long as _cacheNearBlocks stays set, so
            /// changes to the neighbour links are not seen until it is reset. OrderBy is stable, so
            /// blocks at equal distance keep the depth-first order.
            /// </summary>
            public IEnumerable<StationBlockInfoItem> FindNearBlockItems()
            {
                if (_cacheNearBlocks != null)
                    return _cacheNearBlocks;

                var result = new LinkedList<StationBlockInfoItem>();

                _EachBlock(
                    (info, step, distance) =>
                    {
                        result.AddLast(new StationBlockInfoItem(info, step, distance));
                    },
                    distance: 0);

                return _cacheNearBlocks = result.OrderBy(item => item.Distance).ToArray();
            }

            /// <summary>
            /// Decides whether this block may be taken out of the station by looking at its
            /// neighbour links and the kinds of the blocks involved.
            /// </summary>
            public bool IsCanBeRemoved()
            {
                // A lift block is removable only when it has no bottom, left or right neighbour
                // and the block above it is also a lift.
                if (Type.Kind == StoryStationBlockKind.LIFT)
                {
                    return BottomBlock == null && LeftBlock == null
                                               && RightBlock == null && TopBlock != null
                                               && TopBlock.Type.Kind == StoryStationBlockKind.LIFT;
                }
                else
                {
                    // Any non-lift block sitting directly under a ROOT block can never be removed.
                    if (TopBlock != null)
                    {
                        if (TopBlock.Type.Kind == StoryStationBlockKind.ROOT)
                        {
                            return false;
                        }
                    }

                    // A gateway block is removable only when nothing is attached below it.
                    if (Type.Kind == StoryStationBlockKind.GATEWAY)
                        return BottomBlock == null;
                    
                    if (Type.Kind == StoryStationBlockKind.ROOT)
                        return false;

                    // Other blocks need at least one free horizontal side. For example, a block
                    // with both a left and a right neighbour returns false.
                    return LeftBlock == null || RightBlock == null;
                }
            }
        }
    }
}
