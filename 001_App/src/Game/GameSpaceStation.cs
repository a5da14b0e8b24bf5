/*
 * Keeps a uid-keyed registry of a space station's blocks and objects, builds new blocks, groups
 * vertically joined lift blocks into lifts, and records which visit is maintaining an object or
 * another visit. Build lets triggers cancel the request, then checks and pays the fee, joins the
 * block to a neighbour and finds its position. It then registers the block and its objects and
 * adds it to a lift. Tick advances lifts, blocks and objects, and afterwards unregisters blocks
 * whose state is DESTRUCTED, splitting or shrinking any lift that ran through them. The BuildState
 * setter moves the station between NORMAL and BUILD states and reports this through OnBuildMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DB.Data;
using App.Game.Inventory;
using App.Game.Notification;
using App.Game.Support;
using App.Game.Trigger;
using App.View.UX;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;
using Dependency = Common.DI.Dependency;

namespace App.Game {
	public partial class GameSpaceStation {
		/// <summary>
		/// Raised by Build after the block's initial objects are placed and before FinishBuild, for
		/// the root block as well as joined blocks.
		/// </summary>
		public Action<StationBlockInfo> OnBuild;
		public Action<StationBlockInfo> OnDestroy;
		public Action<StationBlockInfo> OnNewFreeObject;
		public Action<StationBlockInfo> OnNewObject;
		public Action<StationBlockInfo> OnMoveObject;
		public Action<GamePersonaVisit> OnVisit;
		/// <summary>
		/// Receives (true, block, variant) when block build mode is entered and (false, null, 0)
		/// when it is left.
		/// </summary>
		public Action<bool, StoryStationBlock, int> OnBuildMode;
		/// <summary>
		/// The two Action arguments are the start and finish callbacks passed unchanged from
		/// BusArrive or BusDepart.
		/// </summary>
		public Action<StationBlockInfo, Action, Action> OnBusArrival;
		public Action<StationBlockInfo, Action, Action> OnBusDeparture;
		private GameSpaceStationState state;
		private readonly IDictionary<string, StationBlockInfo> allBlockInfo = new Dictionary<string, StationBlockInfo>();
		private readonly IDictionary<string, StationObjectInfo> allObjectInfo = new Dictionary<string, StationObjectInfo>();
		/// <summary>
		/// Maps an object to the visit that has claimed it for maintenance. Stale entries are
		/// removed lazily by TryGetMaintenanceVisitFor, not when the visit ends.
		/// </summary>
		private readonly IDictionary<StationObjectInfo, GamePersonaVisit> maintenanceVisits = new Dictionary<StationObjectInfo, GamePersonaVisit>();
		/// <summary>
		/// Same claim table for visits that serve another visit, keyed by the visit being served.
		/// </summary>
		private readonly IDictionary<GamePersonaVisit, GamePersonaVisit> maintenanceVisitVisits = new Dictionary<GamePersonaVisit, GamePersonaVisit>();
		/// <summary>
		/// Each lift is a vertical run of lift blocks. TryRegisterAsLift extends or merges runs,
		/// and UnregisterBlock shrinks or splits them.
		/// </summary>
		private readonly List<StationBlockLift> lifts = new List<StationBlockLift>();

		private int storedEnergy;
		private StationBlockInfo rootBlock;
		private StoryStationBlock[] allBlockTypes;
		private GameDate oldNow;
		private bool closed;
		/// <summary>
		/// Last value given to TimeScale. Build copies it to blocks joined later so they run at the
		/// current speed.
		/// </summary>
		private float timeScale = 1F;
		/// <summary>
		/// Non-null while the player is placing or moving something; see BuildState.
		/// </summary>
		private GameSpaceStationBuildState buildState;
		private static readonly Inject<GameUniverseMigration> migration;

		public static GameSpaceStation Find() {
			return Dependency.Get<GameSpaceStation>();
		}

		public bool IsBuildingState => buildState != null;

		public GameSpaceStationBuildState BuildState {
			get => buildState;
			// The old move object is ended before the new one starts, so at most one object is in
			// moving mode. Null or a state with BuildObject leaves block build mode. A state with
			// a BuildBlock enters it. A state with neither changes neither state nor OnBuildMode.
			set {
				buildState?.MoveObject?.EndMoving();
				buildState = value;
				value?.MoveObject?.StartMoving();
				if (value == null || value.BuildObject != null) {
					DisableBuildMode();
					return;
				}

				if (value.BuildBlock) EnableBuildMode(value.BuildBlock, value.BuildBlockVariant);
			}
		}

		public GameSpaceStationState State => state;
		public StationBlockInfo RootBlock => rootBlock;
		public StationBlockInfo ExitBlock => rootBlock;
		/// <summary>
		/// Enumerable.Max over an empty int sequence throws, so this needs at least one registered
		/// block.
		/// </summary>
		public int MaxFloor => AllBlocks.Max(info => info.Floor);
		public bool IsClosed => closed;
		public bool IsOpened => !IsClosed;
		private GameResources sumOfResourcesPerSessionInHour;

		/// <summary>
		/// Computed on first read and then refreshed only by Tick at minute 50; building or
		/// removing blocks does not recompute it.
		/// </summary>
		public GameResources SumOfResourcesPerSessionInHour => sumOfResourcesPerSessionInHour ??= GetSumOfResourcesPerSessionInHour();

		/// <summary>
		/// Applies to the currently registered blocks and lifts only; the value is stored for
		/// blocks built later.
		/// </summary>
		public float TimeScale {
			set {
				AllBlocks.ForEach(info => { info.TimeScale = value; });
				lifts.ForEach(lift => { lift.TimeScale = value; });
				timeScale = value;
			}
		}

		public ICollection<StationObjectInfo> AllObjects => allObjectInfo.Values;

		/// <summary>
		/// Synced in Tick from each object's WorkSpec.Enabled flag, so a newly registered object
		/// appears here only after the next Tick.
		/// </summary>
		private ISet<StationObjectInfo> allObjectsForWork = new HashSet<StationObjectInfo>();
		public ICollection<StationObjectInfo> AllObjectsForWork => allObjectsForWork;
		public ICollection<StationBlockInfo> AllBlocks => allBlockInfo.Values;

		public GameObjectStats TodayStats => new GameObjectStats(AllObjects.Select(info => info.TodayStats));

		public static implicit operator bool(GameSpaceStation obj) => obj != null;

		/// <summary>
		/// Reused buffers that avoid allocating on every Tick. Removal is deferred so allBlockInfo
		/// is not changed while AllBlocks is being enumerated.
		/// </summary>
		private readonly List<StationBlockInfo> needToDestruct = new List<StationBlockInfo>();
		/// <summary>
		/// Holds a copy of a block's objects so that block's list may change while its objects
		/// tick.
		/// </summary>
		private readonly List<StationObjectInfo> cacheBlockObjects = new List<StationObjectInfo>();

		public GameSpaceStation() {
		}

		public GameSpaceStation(GameSpaceStationData data) {
			LoadData(data);
		}

		/// <summary>
		/// Yields null for a null or unknown uid; the lookup runs on the station reached through
		/// Deps.SpaceStation.
		/// </summary>
		public static StationBlockInfo GetByUid(string uid) {
			return Deps.SpaceStation.Apply<StationBlockInfo>(instance => instance.TryGetBlockByUid(uid, out StationBlockInfo station) ? station : null);
		}

		/// <summary>
		/// Only objects that are enabled and able to work count; an object lacking the resource
		/// adds nothing.
		/// </summary>
		public int GetResourceValueOfAllObjects(StoryResource resource) {
			var value = 0;
			foreach (StationObjectInfo info in allObjectInfo.Values) {
				if (!info.Disabled && info.IsAbleToWorking &&
				    info.Resources.TryGet(resource, out GameResource fromStation)) {
					value += fromStation.Value;
				}
			}

			return value;
		}

		/// <summary>
		/// Each matching producer adds effect × production time / 60, summed as a float and rounded
		/// once at the end. Example: effect 10 with time 30 gives 5, and two such producers round
		/// to 10.
		/// </summary>
		public int GetResourceValueOfProductionInHour(StoryResource resource) {
			var value = 0F;
			foreach (StationObjectInfo info in allObjectInfo.Values) {
				if (!info.Disabled && info.IsAbleToWorking && info.IsProducer() && info.IsProducerFor(resource) &&
				    info.GetProductionEffects().TryGet(resource, out GameResource fromStation)) {
					var productionTime = info.GetProductionTime();
					value += fromStation.Value * productionTime / 60F;
				}
			}

			return Mathf.RoundToInt(value);
		}

		/// <summary>
		/// Each working object's session effects are scaled by 60 / session time, then by
		/// MaxCapacity when it exceeds 1. Example: effect 4 with session time 15 gives 16; capacity
		/// 3 makes it 48.
		/// </summary>
		private GameResources GetSumOfResourcesPerSessionInHour() {
			var sumOfResourcesPerHour = new GameResources { AutoFix = false };
			foreach (StationObjectInfo info in allObjectInfo.Values) {
				if (!info.Disabled && info.IsAbleToWorking) {
					GameResources resources = info.GetSessionResourceEffects(true);
					resources.Mul(60F / info.GetSessionTime());
					if (info.MaxCapacity > 1) resources.Mul(info.MaxCapacity);
					sumOfResourcesPerHour.Inc(resources, cache: false);
				}
			}

			return sumOfResourcesPerHour;
		}

		public bool IsMaintenance(StationObjectInfo objectInfo) {
			return TryGetMaintenanceVisitFor(objectInfo, out _);
		}

		public bool IsMaintenance(GamePersonaVisit targetVisit) {
			return TryGetMaintenanceVisitFor(targetVisit, out _);
		}

		/// <summary>
		/// A claim holds only while its visit is not free, not DONE, and has the object as its
		/// current or next target. Otherwise the entry is dropped and false is returned, so
		/// Maintenance can hand the object to another visit.
		/// </summary>
		public bool TryGetMaintenanceVisitFor(StationObjectInfo objectInfo, out GamePersonaVisit visit) {
			if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));
			if (maintenanceVisits.TryGetValue(objectInfo, out visit)) {
				if (visit == null) return false;
				if (visit.IsFree ||
				    visit.State == GamePersonaVisitState.DONE ||
				    visit.CurrentTarget?.Object != objectInfo && visit.CurrentTarget?.NextTarget?.Object != objectInfo) {
					maintenanceVisits[objectInfo] = null;
					maintenanceVisits.Remove(objectInfo);
					visit = null;
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Same rule as for objects, with an extra check: the claim also lapses once the served
		/// visit is disposed.
		/// </summary>
		public bool TryGetMaintenanceVisitFor(GamePersonaVisit targetVisit, out GamePersonaVisit visit) {
			if (targetVisit == null) throw new ArgumentNullException(nameof(targetVisit));
			if (maintenanceVisitVisits.TryGetValue(targetVisit, out visit)) {
				if (visit == null) return false;
				if (visit.IsFree ||
				    visit.State == GamePersonaVisitState.DONE ||
				    targetVisit.Disposed ||
				    visit.CurrentTarget?.Visit != targetVisit && visit.CurrentTarget?.NextTarget?.Visit != targetVisit) {
					maintenanceVisitVisits[targetVisit] = null;
					maintenanceVisitVisits.Remove(targetVisit);
					visit = null;
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Scans every block and returns the first hit in registry order; there is no priority
		/// among overlapping views.
		/// </summary>
		public StationBlockInfo FindBlockWherePointInsideView(Vector2 point) {
			return AllBlocks.FirstOrDefault(info => info.IsPointInsideView(point));
		}

		/// <summary>
		/// Fails only when a different visit still holds a valid claim. Re-claiming by the same
		/// visit succeeds, and a lapsed claim is replaced.
		/// </summary>
		public bool Maintenance(StationObjectInfo objectInfo, GamePersonaVisit visit) {
			if (objectInfo == null) throw new ArgumentNullException(nameof(objectInfo));
			if (visit == null) throw new ArgumentNullException(nameof(visit));
			if (TryGetMaintenanceVisitFor(objectInfo, out GamePersonaVisit otherVisit) && otherVisit != visit)
				return false;
			maintenanceVisits[objectInfo] = visit;
			return true;
		}

		/// <summary>
		/// Visit-to-visit counterpart of the object claim, with the same return rules.
		/// </summary>
		public bool Maintenance(GamePersonaVisit targetVisit, GamePersonaVisit visit) {
			if (targetVisit == null) throw new ArgumentNullException(nameof(targetVisit));
			if (visit == null) throw new ArgumentNullException(nameof(visit));
			if (TryGetMaintenanceVisitFor(targetVisit, out GamePersonaVisit otherVisit) && otherVisit != visit)
				return false;
			maintenanceVisitVisits[targetVisit] = visit;
			return true;
		}

		public bool TryGetBlockByUid(string uid, out StationBlockInfo blockInfo) {
			blockInfo = null;
			// Dictionary.TryGetValue throws on a null key, so a null uid is answered with false
			// first.
			if (uid == null) return false;
			return allBlockInfo.TryGetValue(uid, out blockInfo);
		}

		public bool TryGetObjectByUid(string uid, out StationObjectInfo objectInfo) {
			objectInfo = null;
			if (uid == null) return false;
			return allObjectInfo.TryGetValue(uid, out objectInfo);
		}

		public void Open() {
			closed = false;
		}

		/// <summary>
		/// The notification and flashing message appear only on the transition to closed; repeated
		/// calls do nothing. Open clears the flag without any message.
		/// </summary>
		public void Close() {
			if (!closed) {
				GM.Notify(new GameNotification { Message = "gm.station.is.closing.msg".T() });
				FocusMessage.Create()
					.WithFlashingText("gm.station.is.closing.msg".T().Colored(Color.yellow).Bolded())
					.AutoDone(5f)
					.Show();
				closed = true;
			}
		}

		/// <summary>
		/// Order per call: the hourly sum is refreshed at minute 50, then lifts, then each block
		/// followed by its objects, and finally destructed blocks are unregistered.
		/// </summary>
		public void Tick(GameUniverse gameUniverse) {
			if (gameUniverse.Now.Minute == 50) {
				sumOfResourcesPerSessionInHour = GetSumOfResourcesPerSessionInHour();
			}

			foreach (StationBlockLift lift in lifts) {
				// Each lift is guarded separately, so one failing lift does not stop the others or
				// the block updates.
				try {
					lift.Tick(gameUniverse);
				}
				catch (Exception e) {
					Debug.LogError(e.Message);
					Debug.LogException(e);
				}
			}

			needToDestruct.Clear();
			foreach (StationBlockInfo info in AllBlocks) {
				// A destructed block is neither ticked nor are its objects; it is only collected
				// for removal after the loop.
				if (info.State == StationBlockState.DESTRUCTED) {
					needToDestruct.Add(info);
					continue;
				}

				info.Tick(gameUniverse);
				cacheBlockObjects.Clear();
				cacheBlockObjects.AddRange(info.Objects);
				foreach (StationObjectInfo objectInfo in cacheBlockObjects) {
					// Membership in the work set is rechecked on every tick, so a change to the
					// type's WorkSpec takes effect on the next Tick.
					if (objectInfo.Type.WorkSpec.Enabled) {
						allObjectsForWork.Add(objectInfo);
					}
					else {
						allObjectsForWork.Remove(objectInfo);
					}

					objectInfo.Tick(gameUniverse);
				}
			}

			foreach (StationBlockInfo blockInfo in needToDestruct) {
				UnregisterBlock(blockInfo);
			}

			needToDestruct.Clear();
		}

		/// <summary>
		/// The slept minutes pass for every object at once: building and production catch up. One
		/// failing object does not stop the rest.
		/// </summary>
		public void Sleep(int diffInMinutes) {
			// ToArray takes a snapshot, so objects added or removed during Sleep do not break the
			// loop.
			foreach (StationObjectInfo objectInfo in AllObjects.ToArray()) {
				try {
					objectInfo.Sleep(diffInMinutes);
				}
				catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}

		private void EnableBuildMode(StoryStationBlock stationBlock, int variant) {
			state = GameSpaceStationState.BUILD;
			OnBuildMode?.Invoke(true, stationBlock, variant);
		}

		private void DisableBuildMode() {
			state = GameSpaceStationState.NORMAL;
			OnBuildMode?.Invoke(false, null, 0);
		}

		public void BusArrive(Action onStarted = null, Action onFinished = null) {
			if (rootBlock != null) OnBusArrival?.Invoke(rootBlock, onStarted, onFinished);
		}

		public void BusDepart(Action onStarted = null, Action onFinished = null) {
			if (rootBlock != null) OnBusDeparture?.Invoke(rootBlock, onStarted, onFinished);
		}

		public void Visit(GamePersonaVisit visit) {
			// A visit still in REQUEST state is only logged and not sent to the root block.
			if (visit.State != GamePersonaVisitState.REQUEST) visit.ToStation(RootBlock);
			EditorDebug.Log($"New visit on station of {visit.Race}");
		}

		public void EachLift(Action<StationBlockLift> onLift) {
			lifts.ForEach(onLift);
		}

		/// <summary>
		/// request.variant indexes block.Variants directly, so an out-of-range variant throws. The
		/// result is false when protagonist evaluates false.
		/// </summary>
		public bool CanBuildWithFee(GameSpaceBuildRequest request) {
			StoryStationBlock block = request.block;
			StoryStationBlockVariant variant = block.Variants[request.variant];
			return protagonist
			       && protagonist.Get.Resources.Has(GameCosts.Of(block, variant));
		}

		private bool CanBuildWithFee(StoryStationObject stationObject) {
			return protagonist
			       && protagonist.Get.Resources.Has(GameCosts.Of(stationObject));
		}

		public bool CanBuild(StoryStationObject stationObject) {
			// Inventoriable objects need one item in the inventory instead of a fee, with false as
			// the fallback value passed to Apply.
			if (stationObject.Inventoriable) {
				return Deps.Inventory.Apply(inventory => inventory.Has(stationObject, 1), false);
			}

			return CanBuildWithFee(stationObject);
		}

		/// <summary>
		/// A dry run that never pays, registers or checks for conflicts. It joins a temporary
		/// BUILDING block, lets DeterminateNew place it from its neighbours, reads its position and
		/// unjoins it again.
		/// </summary>
		public Vector2Int GetBuildPosition(GameSpaceBuildRequest request) {
			StationBlockInfo joinTo = request.joinToBlock;
			StationBlockJoinToDirection direction = request.direction;
			if (joinTo == null) throw new ArgumentNullException("joinToBlock");
			var tempBlockInfo = new StationBlockInfo(request.block, request.variant, StationBlockState.BUILDING);
			joinTo.JoinBlock(tempBlockInfo, direction);
			StationBlockUtils.DeterminateNew(tempBlockInfo, GetBlockAt);
			Vector2Int position = tempBlockInfo.Position;
			joinTo.UnJoinBlock(tempBlockInfo);
			return position;
		}

		public StationBlockInfo Build(GameSpaceBuildRequest request) {
			GameUniverse.Triggers
				.Invoke("BeforeBuildBlock", request)
				.Invoke("BeforeBuildBlock-" + request.block.name, request);
			// A trigger handler can cancel the request, and the method then returns null before
			// anything is created.
			if (request.IsCanceled) return null;
			StoryStationBlock block = request.block;
			var variant = request.variant;
			StationBlockInfo joinTo = request.joinToBlock;
			StationBlockJoinToDirection direction = request.direction;
			if (!block) throw new ArgumentNullException(nameof(block));
			var buildBlock = new StationBlockInfo(block, variant, StationBlockState.BUILDING);
			// The root block becomes rootBlock without any fee or conflict check, and its initial
			// objects always come from variant 0.
			if (block.Kind == StoryStationBlockKind.ROOT) {
				rootBlock = buildBlock;
				buildBlock.BuildInitial(block.Variants[0].InitialObjects, request.atOnce);
				OnBuild?.Invoke(buildBlock);
				buildBlock.FinishBuild();
				RegisterBlock(buildBlock);
				TryRegisterAsLift(buildBlock);
				foreach (StationBlockInfo blockInfo in AllBlocks) {
					blockInfo.ClearCache();
				}

				return buildBlock;
			}
			else {
				if (joinTo == null) throw new ArgumentNullException("joinToBlock");
				GameResources resources = null;
				// With noFee set, resources stays null, which skips both the affordability check
				// and the later Spend.
				if (!request.noFee) {
					resources = GameCosts.Of(buildBlock);
					if (protagonist && !protagonist.Get.Resources.Has(resources)) {
						return null;
					}
				}
				
				// The block must be joined before DeterminateNew and the conflict checks, because
				// its position comes from that join.
				joinTo.JoinBlock(buildBlock, direction);
				StationBlockUtils.DeterminateNew(buildBlock, GetBlockAt);
				// On conflict nothing has been paid yet, and the temporary join is undone by
				// unjoining the new block from joinTo.
				if (direction == StationBlockJoinToDirection.RIGHT && StationBlockUtils.IsRightBlockConflict(buildBlock, GetBlockAt) ||
				    direction == StationBlockJoinToDirection.LEFT && StationBlockUtils.IsLeftBlockConflict(buildBlock, GetBlockAt) ||
				    StationBlockUtils.IsBlockConflict(buildBlock, GetBlockAt)) {
					joinTo.UnJoinBlock(buildBlock);
					Debug.LogError($"Failed to build block ({buildBlock}) at this position");
					return null;
				}

				// Payment happens only after the conflict checks pass, so a rejected placement
				// costs nothing.
				if (resources != null && protagonist) {
					protagonist.Get.Spend(resources);
				}

				buildBlock.BuildInitial(block.Variants[variant].InitialObjects, request.atOnce);
				OnBuild?.Invoke(buildBlock);
				GameUniverse.Triggers
					.Invoke("StartBuildBlock", buildBlock)
					.Invoke("StartBuildBlock-" + block.name, buildBlock);
				Deps.TriggerManager.OnExists<GameTriggerManager>(instance => instance.StartBuildStationBlock(buildBlock));

				buildBlock.FinishBuild();
				// The root branch does not copy timeScale; only joined blocks get the current
				// speed here.
				buildBlock.TimeScale = timeScale;

				RegisterBlock(buildBlock);
				TryRegisterAsLift(buildBlock);
				// The caches of all registered blocks are cleared after every build, not just the
				// neighbours.
				foreach (StationBlockInfo blockInfo in AllBlocks) {
					blockInfo.ClearCache();
				}

				return buildBlock;
			}
		}

		/// <summary>
		/// Only unjoins the block. It leaves the registry when Tick finds it in the DESTRUCTED
		/// state.
		/// </summary>
		public void RemoveBlock(StationBlockInfo blockInfo) {
			blockInfo.UnJoinBlock();
		}

		/// <summary>
		/// Linear scan over all blocks; returns null when no block occupies the position.
		/// </summary>
		public StationBlockInfo GetBlockAt(Vector2Int position) {
			return AllBlocks.FirstOrDefault(info => info.Position == position);
		}

		/// <summary>
		/// Indexes the objects present at registration time. An existing uid is overwritten rather
		/// than duplicated.
		/// </summary>
		private void RegisterBlock(StationBlockInfo blockInfo) {
			EditorDebug.Log($"Insert block {blockInfo.Type.name} to {blockInfo.Position}");
			allBlockInfo[blockInfo.Uid] = blockInfo;
			foreach (StationObjectInfo objectInfo in blockInfo.Objects) {
				allObjectInfo[objectInfo.Uid] = objectInfo;
			}
		}

		/// <summary>
		/// Only the first lift that contains the block is changed, because of the break. A middle
		/// block splits that lift into a top and a bottom part, and an end block is just removed
		/// from it. Lifts left empty are then dropped.
		/// </summary>
		private void UnregisterBlock(StationBlockInfo blockInfo) {
			var addLifts = new List<StationBlockLift>();
			var removeLifts = new List<StationBlockLift>();
			foreach (StationBlockLift lift in lifts) {
				if (lift.HasFloorBlock(blockInfo)) {
					if (lift.IsFloorBlockInMiddle(blockInfo)) {
						(StationBlockLift topLift, StationBlockLift bottomLift) = lift.Split(blockInfo);
						addLifts.Add(topLift);
						addLifts.Add(bottomLift);
						removeLifts.Add(lift);
					}
					else {
						lift.RemoveFloorBlock(blockInfo);
					}

					break;
				}
			}

			addLifts.ForEach(lift => { lifts.Add(lift); });
			removeLifts.ForEach(lift => { lifts.Remove(lift); });
			lifts.RemoveAll(lift => lift.Blocks.Count == 0);

			allBlockInfo.Remove(blockInfo.Uid);
			// Each of the block's objects also loses its maintenance claim and its place in the
			// work set.
			foreach (StationObjectInfo objectInfo in blockInfo.Objects) {
				UnregisterObject(objectInfo);
			}
		}

		/// <summary>
		/// A block already in a lift is left alone. Otherwise it is added to the lift holding its
		/// bottom neighbour. When its top neighbour's lift also exists, the lower lift is connected
		/// under the upper one and removed from the list. Example: lower lift L and upper lift U
		/// around a new block merge into one lift, U. With no neighbouring lift, a new single-block
		/// lift is started at the block's floor.
		/// </summary>
		private void TryRegisterAsLift(StationBlockInfo blockInfo) {
			if (!blockInfo.HasLift) return;
			StationBlockLift lift = FindLift(blockInfo);
			if (lift != null) return;
			if (blockInfo.BottomBlock != null) {
				lift = FindLift(blockInfo.BottomBlock);
				lift?.AddFloorBlock(blockInfo);
			}

			if (blockInfo.TopBlock != null) {
				StationBlockLift anotherLift = FindLift(blockInfo.TopBlock);
				if (lift == null && anotherLift != null) {
					lift = anotherLift;
					lift.AddFloorBlock(blockInfo);
				}
				else if (anotherLift != null) {
					anotherLift.ConnectToBottom(lift);
					lifts.Remove(lift);
					lift = anotherLift;
				}
			}

			if (lift == null) {
				lift = new StationBlockLift(blockInfo) {
					Floor = blockInfo.Floor
				};
				lifts.Add(lift);
			}
		}

		/// <summary>
		/// Returns null for blocks without a lift and for lift blocks not yet in any lift; the
		/// count is read once before the loop.
		/// </summary>
		public StationBlockLift FindLift(StationBlockInfo blockInfo) {
			if (!blockInfo.HasLift) return null;
			StationBlockLift lift = null;
			for (int i = lifts.Count, idx = 0; idx < i; idx++) {
				StationBlockLift l = lifts[idx];
				if (l.HasFloorBlock(blockInfo)) {
					lift = l;
					break;
				}
			}

			return lift;
		}

		/// <summary>
		/// Does not touch maintenanceVisitVisits, which is keyed by visits rather than objects.
		/// </summary>
		private void UnregisterObject(StationObjectInfo objectInfo) {
			maintenanceVisits.Remove(objectInfo);
			allObjectsForWork.Remove(objectInfo);
			allObjectInfo.Remove(objectInfo.Uid);
		}

		private void RegisterObject(StationObjectInfo objectInfo) {
			allObjectInfo[objectInfo.Uid] = objectInfo;
		}

		/// <summary>
		/// Skips the fee and builds at once, but still runs the Before/Start triggers, so a handler
		/// can cancel the build. A position conflict also makes it return null.
		/// </summary>
		public StationBlockInfo BuildNow(StoryStationBlock block,
			int variant,
			StationBlockInfo joinToBlock,
			StationBlockJoinToDirection direction) {
			return Build(new GameSpaceBuildRequest {
				block = block,
				variant = variant,
				joinToBlock = joinToBlock,
				direction = direction,
				atOnce = true,
				noFee = true
			});
		}

		/// <summary>
		/// Builds the root block first. For each row it adds one lift block below the previous
		/// row's lift block. From that lift block it chains the row's left and right presets
		/// outward, each joined to the one before on that side and given the preset's extra initial
		/// objects. Without a LiftBlock, the rows are ignored.
		/// </summary>
		public void BuildNow(GameUniverseStationGeneration stationGeneration) {
			BuildNow(stationGeneration.RootBlock, 0, null, StationBlockJoinToDirection.BOTTOM);
			if (stationGeneration.LiftBlock) {
				StationBlockInfo currentBlock = RootBlock;
				foreach (GameUniverseStationRow row in stationGeneration.Rows) {
					currentBlock = BuildNow(stationGeneration.LiftBlock, 0, currentBlock, StationBlockJoinToDirection.BOTTOM);
					if (row.leftSide != null) {
						StationBlockInfo blockInfo = currentBlock;
						foreach (GameUniverseStationPreset preset in row.leftSide) {
							blockInfo = BuildNow(preset.Block, preset.Variant, blockInfo, StationBlockJoinToDirection.LEFT);
							preset.InitialObjects?.ForEach(initial => {
								blockInfo.AddObject(initial);
							});
						}
					}
					
					if (row.rightSide != null) {
						StationBlockInfo blockInfo = currentBlock;
						foreach (GameUniverseStationPreset preset in row.rightSide) {
							blockInfo = BuildNow(preset.Block, preset.Variant, blockInfo, StationBlockJoinToDirection.RIGHT);
							preset.InitialObjects?.ForEach(initial => {
								blockInfo.AddObject(initial);
							});
						}
					}
				}
			}
		}
	}
}
