/*
 * Holds the live state of one station block: its identity, story type and variant, grid position,
 * its four neighbour links, the objects inside it, its visits and its admission restrictions.
 * Neighbour links are two-way. JoinBlock and UnJoinBlock set both sides of a link, and each link
 * setter drops the cached neighbour list so that GetJointBlocks rebuilds it on its next call.
 * Level-resource values are added up from the block's working objects and its paid on-station
 * visits, raised to the resource minimum and memoised per resource. A block is either created
 * fresh from a story type with a new GUID, or restored from saved data, which rebuilds its objects
 * and then calls RefreshAccessible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Support;
using App.DataTypes.Trait;
using App.DB.Data;
using App.View.Space;
using Common.DI;
using Common.UX;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game
{
	public partial class GameSpaceStation
	{
		public partial class StationBlockInfo : IInspectable, ICameraMoveable, IToRichText
		{
			public string Uid { get; }

			/// <summary>
			/// A non-empty custom name takes precedence; an empty or null one falls back to the
			/// type's title.
			/// </summary>
			public string Title
			{
				get
				{
					if (HasCustomName)
						return CustomName;
					return Type.Title;
				}
			}

			/// <summary>
			/// Only blocks of SIMPLE kind may be renamed.
			/// </summary>
			public bool IsCanBeRenamed => Type.Kind == StoryStationBlockKind.SIMPLE;

			public bool HasCustomName => !string.IsNullOrEmpty(CustomName);

			public string CustomName
			{
				get => customName;
				set => customName = value;
			}
			
			public StationBlockState State { get; private set; }

			public StoryStationBlock Type { get;}

			public SpaceStationBlockView View { get; private set; }

			public List<StationObjectInfo> Objects { get; } = new();

			public StoryStationBlockVariant Variant { get; }

			public StoryStationBlockPattern Pattern => Variant.Pattern;

			private StationBlockInfo _topBlock;

			public StationBlockInfo TopBlock
			{
				get => _topBlock;

				// The setter drops the cached neighbour list but does not touch the neighbour's
				// opposite link; JoinBlock and UnJoinBlock keep both sides in step.
				set
				{
					this._topBlock = value;
					this._cachedJointBlocks = null;
				}
			}

			private StationBlockInfo _bottomBlock;

			public StationBlockInfo BottomBlock
			{
				get => _bottomBlock;

				set
				{
					this._bottomBlock = value;
					this._cachedJointBlocks = null;
				}
			}

			private StationBlockInfo _leftBlock;

			public StationBlockInfo LeftBlock
			{
				get => _leftBlock;

				set
				{
					this._leftBlock = value;
					this._cachedJointBlocks = null;
				}
			}

			private StationBlockInfo _rightBlock;

			public StationBlockInfo RightBlock
			{
				get => _rightBlock;

				set
				{
					this._rightBlock = value;
					this._cachedJointBlocks = null;
				}
			}

			/// <summary>
			/// LIFT and ROOT kinds count as having a lift; a null Type gives false rather than
			/// throwing.
			/// </summary>
			public bool HasLift =>
				this.Type != null && this.Type.Kind is StoryStationBlockKind.LIFT or StoryStationBlockKind.ROOT;

			/// <summary>
			/// x maps to Offset and y to Floor, so (3, 2) means offset 3 on floor 2.
			/// </summary>
			public Vector2Int Position
			{
				get => new(Offset, Floor);
				set
				{
					Floor = value.y;
					Offset = value.x;
				}
			}

			/// <summary>
			/// A variant without a pattern counts as one cell wide.
			/// </summary>
			public int Size => Pattern == null ? 1 : Pattern.Size;

			public int Floor { get; private set; }

			public int Offset { get; private set; }

			public IEnumerable<GamePersonaVisit> SessionVisits => FindAllSessionVisits();

			/// <summary>
			/// Write-only: the value is pushed to every object currently in Objects and then stored
			/// for this block.
			/// </summary>
			public float TimeScale
			{
				set
				{
					foreach (var station in Objects)
					{
						station.TimeScale = value;
					}

					timeScale = value;
				}
			}

			public IReadOnlyCollection<AlienRace> ForbiddenRaces => forbiddenRaces;

			public IReadOnlyCollection<AlienRace> OnlyRaces => onlyRaces;

			public IReadOnlyCollection<StoryEvent.GuestType> ForbiddenGuestTypes => forbiddenGuestTypes;

			public IReadOnlyCollection<StoryEvent.GuestType> OnlyGuestTypes => onlyGuestTypes;

			public IReadOnlyCollection<PersonaTrait> ForbiddenPersonaTraits => forbiddenPersonaTraits;

			public IReadOnlyCollection<PersonaTrait> OnlyPersonaTraits => onlyPersonaTraits;

			public GameResources OnlyResources => onlyResources;

			public GameResources ForbiddenResources => forbiddenResources;

			public StoryStationBlockColor Color { get; set; }

			/// <summary>
			/// Each read builds a new aggregate from the objects' current stats, so nothing here is
			/// cached.
			/// </summary>
			public GameObjectStats Stats => new(Objects.Select(info => info.Stats));

			public GameObjectStats TodayStats => new(Objects.Select(info => info.TodayStats));

			private StoryStationObjectAvailabilitySpec.InspectionStateKind onlyInspectionState;
			private StoryStationObjectAvailabilitySpec.InspectionStateKind forbiddenInspectionState;
			private float timeScale = 1;
			private readonly IDictionary<StoryStationObject.PlaceKindVariant, Common.Types.GridValue<StationObjectInfo>> objectViewGrids = new Dictionary<StoryStationObject.PlaceKindVariant, Common.Types.GridValue<StationObjectInfo>>();
			/// <summary>
			/// Null means stale; GetJointBlocks rebuilds the list lazily and stores it here.
			/// </summary>
			private LinkedList<StationBlockInfo> _cachedJointBlocks;
			private StationBlockInfoItem[] _cacheNearBlocks;
			private string customName;

			/// <summary>
			/// The variant is an index into type.Variants. The Uid is a fresh GUID, and Position
			/// stays at (0, 0) until it is set.
			/// </summary>
			public StationBlockInfo(StoryStationBlock type, int variant = 0, StationBlockState state = StationBlockState.WORKING)
			{
				Uid = Guid.NewGuid().ToString();
				Type = type;
				Variant = type.Variants[variant];
				State = state;
				Color = type.Color;
			}

			public StationBlockInfo(GameSpaceStationData.StationBlockData data)
			{
				Uid = data.Uid;
				State = data.State;
				CustomName = data.CustomName;
				Type = data.Block;
				Variant = data.Block.Variants[data.Variant];
				Position = data.Position;
				// When data.Color tests false, the block falls back to its type's colour.
				Color = data.Color ? data.Color : Type.Color;

				foreach (var objectData in data.Objects)
				{
					// An object whose type cannot be resolved is skipped with a warning, so one
					// bad entry does not stop the block from loading.
					if (objectData.Object == null)
					{
						Debug.LogWarning($"Failed to find object type of object id = {objectData.Uid}");
						continue;
					}

					var info = new StationObjectInfo(this, objectData);
					RegisterObject(info);
				}

				// Runs after every object is registered, so it sees the full object set.
				RefreshAccessible();
			}

			/// <summary>
			/// Memoises GetLevelResourceValue per resource; once an entry exists it is returned
			/// without recomputing.
			/// </summary>
			private readonly IDictionary<StoryResource, int> _cacheResources =
				new ConcurrentDictionary<StoryResource, int>();

			private readonly IList<GamePersonaVisit> _visits = new Common.Types.UniqueList<GamePersonaVisit>();
			private HashSet<AlienRace> forbiddenRaces = new();
			private HashSet<StoryEvent.GuestType> forbiddenGuestTypes = new();
			private HashSet<PersonaTrait> forbiddenPersonaTraits = new();
			private HashSet<AlienRace> onlyRaces = new();
			private HashSet<StoryEvent.GuestType> onlyGuestTypes = new();
			private HashSet<PersonaTrait> onlyPersonaTraits = new();
			private GameResources forbiddenResources = new() { ReadOnly = true };
			private GameResources onlyResources = new() { ReadOnly = true };

			/// <summary>
			/// Builds a new collection with AutoFix off, holding one entry for each story resource
			/// flagged IsAsLevel. With no story universe, the empty-array fallback yields an empty
			/// result.
			/// </summary>
			public GameResources GetLevelResources()
			{
				var resources = new GameResources
				{
					AutoFix = false
				};

				var levelResources = Deps.StoryUniverse.Apply(it => it.Resources, Array.Empty<StoryResource>())
				                         .Where(it => it.IsAsLevel);

				foreach (var levelResource in levelResources)
				{
					resources
						.GetOrCreate(levelResource)
						.Set(GetLevelResourceValue(levelResource));
				}

				return resources;
			}

			public StoryResourceLevel GetLevel(StoryResource levelResource)
			{
				// Resources that are not level resources have no level here.
				if (!levelResource.IsAsLevel) return null;
				return levelResource.GetLevel(GetLevelResourceValue(levelResource));
			}

			public int GetLevelResourceValue(StoryResource levelResource)
			{
				// Resources that are not level resources always count as 0, and nothing is cached
				// for them.
				if (!levelResource.IsAsLevel) return 0;

				if (_cacheResources.TryGetValue(levelResource, out var cachedValue))
				{
					return cachedValue;
				}

				var value = 0;

				for (var i = 0; i < Objects.Count; i++)
				{
					var objectInfo = Objects[i];

					if (objectInfo.Resources.TryGet(levelResource, out var resource))
					{
						// An object contributes either when the resource does not depend on
						// activity and its value is non-negative, or when the object is fully
						// working: able to work, not disabled, visited if sessions are enabled or
						// it has owners, not waiting for a co-worker, and producing if it has a
						// production time.
						if (
							!levelResource.AsLevelActive && resource.Value >= 0 ||
							     objectInfo.IsAbleToWorking && !objectInfo.Disabled &&
							     (!objectInfo.Type.SessionSpec.Enabled || objectInfo.SessionVisits.Count != 0) &&
							     (objectInfo.Owners.Count <= 0 || objectInfo.SessionVisits.Count != 0) &&
							     !objectInfo.IsNeedCoWorkerAtNow &&
							     (objectInfo.Type.ProductionSpec.ProductionTime <= 0 || objectInfo.IsProducing()))
						{
							value += resource.Value;
						}
						
					}
				}

				for (var i = 0; i < _visits.Count; i++)
				{
					// Re-checks the bound on each pass, so the loop stops cleanly if the visit
					// list shrinks while it runs.
					if (i >= _visits.Count) break;
					var visit = _visits[i];

					// Only visits that are on the station and not free add their resource value.
					if (visit != null && visit.State == GamePersonaVisitState.ON_STATION && !visit.IsFree &&
					    visit.Resources.TryGet(levelResource, out var resource))
					{
						value += resource.Value;
					}
				}

				// Raises the total to the minimum; for example, objects summing to -3 with Min 0
				// give 0.
				if (value < levelResource.Min)
				{
					value = levelResource.Min;
				}

				_cacheResources[levelResource] = value;

				return value;
			}

			/// <summary>
			/// Drops only the neighbour caches; the level-resource cache is kept.
			/// </summary>
			public void ClearCache()
			{
				_cachedJointBlocks = null;
				_cacheNearBlocks = null;
			}

			/// <summary>
			/// Detaches this block from all four neighbours, clearing each neighbour's back link as
			/// well.
			/// </summary>
			public void UnJoinBlock()
			{
				if (TopBlock != null)
				{
					TopBlock.BottomBlock = null;
					TopBlock = null;
				}

				if (BottomBlock != null)
				{
					BottomBlock.TopBlock = null;
					BottomBlock = null;
				}

				if (LeftBlock != null)
				{
					LeftBlock.RightBlock = null;
					LeftBlock = null;
				}

				if (RightBlock != null)
				{
					RightBlock.LeftBlock = null;
					RightBlock = null;
				}

				ClearCache();
			}

			/// <summary>
			/// Detaches the given block from all its neighbours the same way, then clears this
			/// block's caches.
			/// </summary>
			public void UnJoinBlock(StationBlockInfo blockInfo)
			{
				if (blockInfo.TopBlock != null)
				{
					blockInfo.TopBlock.BottomBlock = null;
					blockInfo.TopBlock = null;
				}

				if (blockInfo.BottomBlock != null)
				{
					blockInfo.BottomBlock.TopBlock = null;
					blockInfo.BottomBlock = null;
				}

				if (blockInfo.LeftBlock != null)
				{
					blockInfo.LeftBlock.RightBlock = null;
					blockInfo.LeftBlock = null;
				}

				if (blockInfo.RightBlock != null)
				{
					blockInfo.RightBlock.LeftBlock = null;
					blockInfo.RightBlock = null;
				}

				ClearCache();
			}

			/// <summary>
			/// First detaches blockInfo from everything, then links it on the named side of this
			/// block. For example, TOP makes blockInfo this block's top and makes this block
			/// blockInfo's bottom.
			/// </summary>
			public void JoinBlock(StationBlockInfo blockInfo, StationBlockJoinToDirection direction)
			{
				UnJoinBlock(blockInfo);

				switch (direction)
				{
					case StationBlockJoinToDirection.TOP:
						TopBlock = blockInfo;
						blockInfo.BottomBlock = this;
						break;
					case StationBlockJoinToDirection.BOTTOM:
						BottomBlock = blockInfo;
						blockInfo.TopBlock = this;
						break;
					case StationBlockJoinToDirection.LEFT:
						LeftBlock = blockInfo;
						blockInfo.RightBlock = this;
						break;
					case StationBlockJoinToDirection.RIGHT:
						RightBlock = blockInfo;
						blockInfo.LeftBlock = this;
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
				}

				ClearCache();
			}

			/// <summary>
			/// The order is top, right, bottom, left. The cached list itself is returned, so
			/// callers share one instance until a link changes.
			/// </summary>
			public IEnumerable<StationBlockInfo> GetJointBlocks()
			{
				if (_cachedJointBlocks != null)
					return _cachedJointBlocks;

				var collection = new LinkedList<StationBlockInfo>();
				if (TopBlock != null) collection.AddLast(TopBlock);
				if (RightBlock != null) collection.AddLast(RightBlock);
				if (BottomBlock != null) collection.AddLast(BottomBlock);
				if (LeftBlock != null) collection.AddLast(LeftBlock);

				return _cachedJointBlocks = collection;
			}

			/// <summary>
			/// Visits neighbours in the order right, left, bottom, top. A callback returning false
			/// stops the walk, and a null callback does nothing.
			/// </summary>
			public void EachJointBlock(Func<StationBlockInfo, bool> onEach)
			{
				if (onEach == null)
					return;
				if (RightBlock != null && !onEach(RightBlock))
					return;
				if (LeftBlock != null && !onEach(LeftBlock))
					return;
				if (BottomBlock != null && !onEach(BottomBlock))
					return;
				if (TopBlock != null && !onEach(TopBlock))
					return;
			}

			public StationBlockInfo GetJointBlock(StationBlockJoinToDirection direction)
			{
				// Returns null when there is no neighbour on that side; an undefined direction
				// value throws.
				return direction switch
				{
					StationBlockJoinToDirection.TOP => TopBlock,
					StationBlockJoinToDirection.LEFT => LeftBlock,
					StationBlockJoinToDirection.BOTTOM => BottomBlock,
					StationBlockJoinToDirection.RIGHT => RightBlock,
					_ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
				};
			}

			public void InjectView(SpaceStationBlockView view)
			{
				this.View = view;
			}

			/// <summary>
			/// A destroyed block never contains a point. Any exception, such as one from a missing
			/// view, is treated as outside.
			/// </summary>
			public bool IsPointInsideView(Vector2 point)
			{
				if (State == StationBlockState.DESTRUCTED)
					return false;
				try
				{
					return View.PointInsideCollider2D.IsPointWithinCollider(point);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}
