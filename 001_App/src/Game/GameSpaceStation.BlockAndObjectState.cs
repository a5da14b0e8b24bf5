/*
 * Station blocks and the objects placed in them. A block builds its access rules by merging the
 * availability specs of its enabled objects, then uses them to decide whether a visit may enter.
 * Removal is staged. RequireDestroy marks the block, asks its objects to be destroyed, ends
 * visitor sessions and sends visitors to a nearby working block. Tick then calls TryDestroy each
 * time until no objects or visits are left, and Destroy unregisters, unjoins, clears the cache and
 * disposes. The object part holds per-object state and derived checks: build progress, capacity,
 * repair need, a Version-keyed resource check, and whether the object may move, be destroyed or
 * produce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DB.Data;
using App.DB.Support;
using App.DataTypes;
using App.DataTypes.Support;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Support;
using App.DataTypes.Trait;
using App.Game.Station;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.World;
using App.Game.World.System;
using App.View;
using App.View.Support;
using Common.Types;
using Common.UX;
using Common.Ext;
using Common.GFX;
using UnityEngine;
using SysVector2 = System.Numerics.Vector2;
using System.Numerics;
using Common.Audio;
using Common.Unity;
using Common.Input;
using Vector2 = UnityEngine.Vector2;
using System.ComponentModel;
using static App.DB.Data.GameSpaceStationData;
using static Common.Types.L18N;

namespace App.Game {
	public partial class GameSpaceStation {

		public partial class StationBlockInfo : IInspectable, ICameraMoveable, IToRichText
		{
			
			/// <summary>
			/// All sets are filled into locals and assigned to the fields only at the end, so the
			/// fields are never seen half-built. Only enabled specs count. Forbidden specs merge
			/// into the forbidden sets and the others into the "only" sets. Two objects allowing
			/// races A and B give onlyRaces {A, B}, so either race passes. For inspection state,
			/// the last non-None value in Objects order wins. Resources from several specs are
			/// summed with Inc.
			/// </summary>
			private void RefreshAccessible() {
				var _forbiddenRaces = new HashSet<AlienRace>();
				var _forbiddenGuestTypes = new HashSet<StoryEvent.GuestType>();
				var _forbiddenPersonaTraits = new HashSet<PersonaTrait>();
				var _forbiddenResources = new GameResources();
				var _forbiddenInspectionState = StoryStationObjectAvailabilitySpec.InspectionStateKind.None;
				var _onlyRaces = new HashSet<AlienRace>();
				var _onlyGuestTypes = new HashSet<StoryEvent.GuestType>();
				var _onlyPersonaTraits = new HashSet<PersonaTrait>();
				var _onlyResources = new GameResources();
				var _onlyInspectionState = StoryStationObjectAvailabilitySpec.InspectionStateKind.None;
				foreach( var info in Objects.Where( it => it.Type.AvailabilitySpec.Enabled ) ) {
					var spec = info.Type.AvailabilitySpec;
					if( spec.Forbidden ) {
						spec.Races.ForEach( alienRace => _forbiddenRaces.Add( alienRace ) );
						spec.GuestTypes.ForEach( type => _forbiddenGuestTypes.Add( type ) );
						spec.PersonaTraits.ForEach( trait => _forbiddenPersonaTraits.Add( trait ) );
						_forbiddenResources.Inc( spec.Resources );
						if( spec.InspectionState != StoryStationObjectAvailabilitySpec.InspectionStateKind.None ) {
							_forbiddenInspectionState = spec.InspectionState;
						}
					}
					else {
						spec.Races.ForEach( alienRace => _onlyRaces.Add( alienRace ) );
						spec.GuestTypes.ForEach( type => _onlyGuestTypes.Add( type ) );
						spec.PersonaTraits.ForEach( trait => _onlyPersonaTraits.Add( trait ) );
						_onlyResources.Inc( spec.Resources );
						if( spec.InspectionState != StoryStationObjectAvailabilitySpec.InspectionStateKind.None ) {
							_onlyInspectionState = spec.InspectionState;
						}
					}
				}
				// Both resource sets are marked read-only before they are published as fields.
				_onlyResources.ReadOnly = _forbiddenResources.ReadOnly = true;
				forbiddenRaces = _forbiddenRaces;
				forbiddenGuestTypes = _forbiddenGuestTypes;
				forbiddenPersonaTraits = _forbiddenPersonaTraits;
				forbiddenResources = _forbiddenResources;
				forbiddenInspectionState = _forbiddenInspectionState;
				onlyRaces = _onlyRaces;
				onlyGuestTypes = _onlyGuestTypes;
				onlyPersonaTraits = _onlyPersonaTraits;
				onlyResources = _onlyResources;
				onlyInspectionState = _onlyInspectionState;
			}

			/// <summary>
			/// A worker is refused here only when WORKER is a forbidden guest type. Apart from
			/// that, workers and non-visitors skip every rule and reach only the ignored-block
			/// check. A visitor must pass each non-empty "only" rule, then fail every forbidden
			/// rule. Within one set, matching any element is enough.
			/// </summary>
			public bool IsAccessibleFor( GamePersonaVisit visit ) {
				var race = visit.Race;
				if( visit.IsWorker && ForbiddenGuestTypes.Count > 0 && ForbiddenGuestTypes.Contains( StoryEvent.GuestType.WORKER ) ) {
					return false;
				}
				else if( visit.IsVisitor ) {
					if( onlyInspectionState != StoryStationObjectAvailabilitySpec.InspectionStateKind.None )
					{
						// A visit counts as inspected when it can no longer be inspected.
						var inspectedState = !visit.IsCanToInspect;
						// Inspected lets in only inspected visitors, and NotInspected only
						// uninspected ones. Any other value adds no rule.
						switch( onlyInspectionState )
						{
							case StoryStationObjectAvailabilitySpec.InspectionStateKind.Inspected:
								if (!inspectedState)
								{
									return false;
								}
								break;
							case StoryStationObjectAvailabilitySpec.InspectionStateKind.NotInspected:
								if (inspectedState)
								{
									return false;
								}
								break;
						}
					}
					// A visitor with a work contract passes the race restriction even if its race
					// is not listed.
					if( OnlyRaces.Count > 0 && !OnlyRaces.Contains( race ) && !visit.HasWorkContract ) {
						return false;
					}
					// Guest types are tested against the visitor's race, not against the visit
					// itself.
					if( OnlyGuestTypes.Count > 0 && !OnlyGuestTypes.Any( type => race.IsGuestType( type ) ) ) {
						return false;
					}
					if( OnlyPersonaTraits.Count > 0 && !OnlyPersonaTraits.Any( trait => visit.Nature.HasTrait( trait ) ) ) {
						return false;
					}
					// The visitor's resources must satisfy Has for the whole summed OnlyResources
					// set.
					if( OnlyResources.IsNotEmpty() && !visit.Resources.Has( OnlyResources ) ) {
						return false;
					}
					// This is the reverse of the "only" inspection rule: Inspected refuses
					// inspected visitors, and NotInspected refuses uninspected ones.
					if( forbiddenInspectionState != StoryStationObjectAvailabilitySpec.InspectionStateKind.None )
					{
						var inspectedState = !visit.IsCanToInspect;
						switch( forbiddenInspectionState )
						{
							case StoryStationObjectAvailabilitySpec.InspectionStateKind.Inspected:
								if (inspectedState)
								{
									return false;
								}
								break;
							case StoryStationObjectAvailabilitySpec.InspectionStateKind.NotInspected:
								if (!inspectedState)
								{
									return false;
								}
								break;
						}
					}
					// A work contract also lifts the race ban.
					if( ForbiddenRaces.Count > 0 && ForbiddenRaces.Contains( race ) && !visit.HasWorkContract ) {
						return false;
					}
					if( ForbiddenGuestTypes.Count > 0 && ForbiddenGuestTypes.Any( type => race.IsGuestType( type ) ) ) {
						return false;
					}
					if( ForbiddenPersonaTraits.Count > 0 && ForbiddenPersonaTraits.Any( trait => visit.Nature.HasTrait( trait ) ) ) {
						return false;
					}
					if( ForbiddenResources.IsNotEmpty() && visit.Resources.Has( ForbiddenResources ) ) {
						return false;
					}
				}
				// This check applies to every visit kind, workers included.
				if( visit.Nature.IsIgnoredBlock( Type ) ) {
					return false;
				}
				return true;
			}

			public bool IsAbleToInspect(  ) {
				return true;
			}

			public IInspectable GetInspectable(  ) {
				return this;
			}

			public string GetInspectedTitle(  ) {
				return Title;
			}

			public string GetInspectedDescription(  ) {
				return Type.Description;
			}

			public Sprite GetInspectedImage(  ) {
				// Falls back to the type image when there is no variant or the variant has no
				// icon.
				return Variant != null && Variant.Icon ? Variant.Icon : Type.Image;
			}

			/// <summary>
			/// Neighbours are stored by uid and are null where no neighbour is joined. The color
			/// falls back to the type color when none is set.
			/// </summary>
			public StationBlockData ToData(  ) {
				var result = new StationBlockData {
					State = State,
					Uid = Uid,
					Block = Type,
					Variant = Array.IndexOf( Type.Variants, Variant ),
					Color = Color ? Color : Type.Color,
					Position = Position,
					TopBlockUid = TopBlock?.Uid,
					BottomBlockUid = BottomBlock?.Uid,
					LeftBlockUid = LeftBlock?.Uid,
					RightBlockUid = RightBlock?.Uid,
					CustomName = CustomName,
					Objects = new List<StationObjectData>(),
				};
				// IndexOf gives -1 when Variant is null or not in Type.Variants. The saved index
				// then falls back to the first variant.
				if ( result.Variant == -1 ){
					result.Variant = 0;
				}	
				foreach( var objectInfo in Objects ) {
					result.Objects.Add( objectInfo.ToData() );
				}
				return result;
			}

			/// <summary>
			/// The state is set to DESTRUCTED first. The block is unregistered only when a station
			/// exists. Dispose then releases the objects and the view.
			/// </summary>
			public void Destroy(  ) {
				State = StationBlockState.DESTRUCTED;
				Deps.SpaceStation.GetOrDefault?.UnregisterBlock( this );
				UnJoinBlock();
				ClearCache();
				Dispose();
			}

			/// <summary>
			/// Returns false when there is no station or root block, or when any joint neighbour is
			/// the root itself. Each other neighbour must still find a path to the root, using a
			/// fresh search that is given a set holding only this block. One null path makes the
			/// block not removable.
			/// </summary>
			public bool IsAbleToDestroy {
				get {
					var rootBlock = Deps.SpaceStation.GetOrDefault?.RootBlock;
					if ( rootBlock == null ){
						return false;
					}
					var findBlocks = new HashSet<StationBlockInfo>() { this };
					foreach( var blockInfo in GetJointBlocks() ) {
						if ( blockInfo == rootBlock ){
							return false;
						}
						var astar = new StationBlockAStarSearch();
						var path = astar.FindPath( blockInfo, rootBlock, findBlocks );
						if ( path == null ){
							return false;
						}
					}
					return true;
				}
			}

			/// <summary>
			/// Has effect only on a WORKING block. Objects are passed in two rounds: first those
			/// that cannot be destroyed instantly, then those still NEW or BUILDING. Each round
			/// works on an array snapshot, because RequireDestroy can change Objects. Visitors in a
			/// session are ended. Visitors found in the block are sent to the first working near
			/// block with the ESCAPE goal, or left in place if there is none. The method ends with
			/// an immediate removal attempt.
			/// </summary>
			public void RequireDestroy(  ) {
				if( State == StationBlockState.WORKING ) {
					State = StationBlockState.REQUIRE_DESTRUCTED;
					foreach( var objectInfo in Objects.Where( info => !info.IsCanDestroyInstantly() ).ToArray() ) {
						objectInfo.RequireDestroy();
					}
					foreach( var objectInfo in Objects.Where( info => info.State is StationObjectInfoState.NEW or StationObjectInfoState.BUILDING ).ToArray() ) {
						objectInfo.RequireDestroy();
					}
					SessionVisits.ForEach( 
						visit => {
							if ( visit.IsVisitor ){
								visit.EndSession( true, true );
							}
						}
					);
					foreach( var visit in FindVisits() ) {
						if( visit.IsVisitor ) {
							// The near blocks are taken from the visit's own StationBlock.
							var otherBlock = visit.StationBlock.FindNearBlocks().FirstOrDefault( it => it.State == StationBlockState.WORKING );
							if( otherBlock != null ) {
								visit.ApplyTarget( new GamePersonaTarget( otherBlock, Goals.ESCAPE_FROM_BLOCK ) );
							}
						}
					}
					TryDestroy();
				}
			}

			/// <summary>
			/// Only a block still waiting for removal can be restored. Once Destroy has set
			/// DESTRUCTED, this does nothing.
			/// </summary>
			public void CancelDestroy(  ) {
				if( State == StationBlockState.REQUIRE_DESTRUCTED ) {
					State = StationBlockState.WORKING;
					foreach( var objectInfo in Objects.ToArray() ) {
						objectInfo.CancelDestroy();
					}
				}
			}

			/// <summary>
			/// Disposes every object before clearing the list, then drops the view reference.
			/// </summary>
			public void Dispose(  ) {
				foreach( var objectInfo in Objects ) {
					objectInfo.Dispose();
				}
				ClearCache();
				Objects.Clear();
				if( View ) {
					View = null;
				}
			}

			#region ICameraMoveable

			/// <summary>
			/// The view is the camera target, so this is null once the block is disposed.
			/// </summary>
			public object GetPositionForCameraTarget() {
				return View;
			}

			#endregion
            
			public override String ToString(  ) {
				return $"{{ type={Type.name} pos={Position} uid={Uid} state={State} }}";
			}

			/// <summary>
			/// Adds the description, wrapped at 50 and shown in light gray, then an interest line
			/// only when Format returns text. A factor of 1.25 gives 25, shown as "+25", and 0.9
			/// gives -10. Because factor is an int, the range test only skips zero.
			/// </summary>
			public string ToRichText(  ) {
				var sb = new RichTextBuilder();
				sb.Append( GetInspectedDescription().WordWrapped(50).Colored( Colors.LightGray ) );
				var text = GameInterests.Format( GameInterests.Of( this, true ) );
				if( text != null ) {
					sb.AppendLine();
					sb.Append( $"{RichTexts.Icon( "visitor-person" )} {T( "gm.label.interest.what.label", text )}" ); 
					var factor = Mathf.RoundToInt( (GameInterests.FactorOf( this ) - 1) * 100 );
					if( factor < -0.01f || factor > 0.01f ) {
						sb.Append( $" {T( "gm.label.interest.boost.what.label", ((factor > 0 ? "+" : "") + factor).Bolded(), RichTexts.Icon( StoryResource.Beauty.ViewUiIcon ) + " " + GetLevel( StoryResource.Beauty ).Title.Bolded() )}" );
					}
				}
				return sb.ToString();
			}

			/// <summary>
			/// When atOnce is false, objects that need building go through RequireBuild. When
			/// atOnce is true, they finish at once through EndBuild. A null from AddObject is
			/// skipped.
			/// </summary>
			public void BuildInitial( IEnumerable<StoryStationObjectInitial> initials, bool atOnce = false ) {
				foreach( var initial in initials ) {
					var info = AddObject( initial );
					if( info != null && !atOnce ) {
						if( info.IsNeedBuild ) {
							info.RequireBuild();
						}
					}
					else if( info != null && info.IsNeedBuild ) {
						info.EndBuild();
					}
				}
			}

			public void LinkVisit( GamePersonaVisit visit ) {
				_visits.Add( visit );
			}

			public void UnlinkVisit( GamePersonaVisit visit ) {
				_visits.Remove( visit );
			}

			/// <summary>
			/// Proceeds only when every object can be destroyed instantly and no visits remain.
			/// While objects remain, they are asked to destroy themselves and the block waits for a
			/// later tick. Only an empty block is destroyed. Even then, a lift that says it cannot
			/// be deleted now makes this return, and the attempt repeats on the next Tick.
			/// </summary>
			private void TryDestroy(  ) {
				State = StationBlockState.REQUIRE_DESTRUCTED;
				if( Objects.All( info => info.IsCanDestroyInstantly() ) && FindVisitCount() == 0 ) {
					if( Objects.Count > 0 ) {
						foreach( var objectInfo in Objects.ToArray() ) {
							objectInfo.RequireDestroy();
						}
					}
					else {
						var lift = Deps.SpaceStation.GetOrDefault?.FindLift( this );
						if ( lift != null && !lift.IsCanDeleteNow(this) ){
							// уходим по одному
							return;
						}
						Destroy();
					}
				}
			}

			/// <summary>
			/// Retries a pending removal each tick. The resource cache is cleared every tick, so
			/// cached values last at most one tick.
			/// </summary>
			public void Tick( GameUniverse universe ) {
				if( State == StationBlockState.REQUIRE_DESTRUCTED ) {
					TryDestroy();
				}
				_cacheResources.Clear();
			}

			/// <summary>
			/// The Apply handle returns a bool, while the Each handle returns nothing.
			/// </summary>
			public delegate bool EacHBlockApplyHandle( StationBlockInfo blockInfo, int step, int distance );
			public delegate void EachBlockHandle( StationBlockInfo blockInfo, int step, int distance );
		}

		[Serializable]
		public partial class StationObjectInfo : IInspectable, IWithHudPositions, IGridValue, ILoadableData<StationObjectData>, ICameraMoveable, IGameWorldEntityHolder, IStationInterestPointOwner {
			/// <summary>
			/// Holds the Version when IsNeedResourcesForWorking was last worked out. The result is
			/// reused until Version changes.
			/// </summary>
			private ulong versionIsNeedResourcesForWorking;
			private bool cacheIsNeedResourcesForWorking;
			private long age;
			private bool _disposed;
			private int _productionTimePassed;
			private bool _spawnVisits;
			private bool _moving;
			private Vector2?worldPosition;
			private GameWorldEntity _worldEntity;
			private GameResources cacheProductionEffects;
			private bool disabled;

		    #region Datum
			public long Age => age;
			public GameWorldEntity WorldEntity { get; private set; }
			public string Uid { get; private set; }
			public bool Disabled { get => disabled; set => disabled = value; }
			public StationInterestPoint InterestPoint => Type.InterestPoint;
			public StoryStationObject Type { get; }
			public StationObjectInfoState State { get; private set; }
			public Vector2? WorldPosition {
				get =>worldPosition;
				private set => worldPosition = value;
			}
			public GameStationPlaceWhere PlaceWhere { get => placeWhere; set => placeWhere = value; }
			public bool ViewHorizontalFlipped { get; set; }
			public bool ViewVerticalFlipped { get; set; }
			/// <summary>
			/// CustomBuildTime overrides the spec time. With BuildTime 10 and 4 passed,
			/// BuildTimeLeft is 6 and the ready factor is 0.4 while BUILDING or DESTROYING. In any
			/// other state the factor is 1.
			/// </summary>
			public int BuildTime => CustomBuildTime ?? Type.BuildSpec.BuildTime;
			public int? CustomBuildTime { get; set; }
			public int BuildTimeLeft => BuildTime - BuildTimePassed;
			public int BuildTimePassed { get; private set; }
			public float BuildReadyFactor => State is StationObjectInfoState.BUILDING or StationObjectInfoState.DESTROYING 
				? (float)BuildTimePassed / BuildTime
				: 1;
			public StationBlockInfo Block { get; private set; }
			/// <summary>
			/// Covers objects in the same block, this one included, whose session spec is a
			/// modificator. A null or empty category list or object list means no limit. Otherwise
			/// the list must contain this object's category or type.
			/// </summary>
			public IEnumerable<StationObjectInfo> SessionModificatorObjects {
				get => Block.Objects
					           .Where(info => info.Type.SessionSpec.Modificator)
					           .Where(info => info.Type.SessionSpec.ModificatorOnlyCategories == null || info.Type.SessionSpec.ModificatorOnlyCategories.Length == 0 || info.Type.SessionSpec.ModificatorOnlyCategories.Contains(Type.Category))
					           .Where(info => info.Type.SessionSpec.ModificatorOnlyObjects == null || info.Type.SessionSpec.ModificatorOnlyObjects.Length == 0 || info.Type.SessionSpec.ModificatorOnlyObjects.Contains(Type));
			}
			
			/// <summary>
			/// Busy as soon as either the queue or the sessions reach MaxCapacity. Empty needs both
			/// to be empty.
			/// </summary>
			public bool IsBusy => _visitQueue.Count >= MaxCapacity || _sessionVisists.Count >= MaxCapacity;
			public bool IsUsing => _sessionVisists.Count > 0;
			public bool IsEmpty => _visitQueue.Count == 0 && _sessionVisists.Count == 0;
			public bool IsBroken { get; private set; }
			public bool HasNormalState => State == StationObjectInfoState.NORMAL;
			public bool IsAbleToWorking => !IsBroken && HasNormalState && !IsNeedResourcesForWorking;
			/// <summary>
			/// Locked objects and objects without a strength resource never ask for repair. With a
			/// factor of 0.3 and a max of 100, the object asks for repair at strength 30 or below.
			/// </summary>
			public bool IsNeedRepairService {
				get {
					if ( IsLockedService ){
						return false;
					}
					var strengthType = StoryResource.Strength;
					if( Resources.TryGet( strengthType, out var strengthRes ) ) {
						var repairValue = Type.NeedRepairServiceFactor * Resources.GetMax( strengthType );
						return strengthRes.Value <= repairValue;
					}
					return false;
				}
			}
		    
			public bool IsLockedService => lockToService.Count > 0;
			public bool IsLockedToMove => lockToMove.Count > 0;
			public bool IsNotLockedService => lockToService.Count == 0;
			public IEnumerable<string> Breakdowns => breakdowns;
			public IList<GamePersonaVisit> Owners => _owners;
			public ColorSchema ColorSchema { get; private set; }
			
			/// <summary>
			/// Only the first session visit is checked. If it is not a co-worker, a co-worker is
			/// still needed.
			/// </summary>
			public bool IsNeedCoWorkerAtNow {
				get {
					if ( !Type.WorkSpec.Enabled ){
						return false;
					}
					return SessionVisits.Count == 0 || !SessionVisits[0].IsCoWorker;
				}
			}
			/// <summary>
			/// Unnecessary and level resources are skipped. The result is true when any other
			/// resource is below 0.001 of its range and the object is neither a storage nor a
			/// producer for it. So an empty resource that the object stores does not block working.
			/// </summary>
			public bool IsNeedResourcesForWorking {
				get {
					if ( versionIsNeedResourcesForWorking == Version ){
						return cacheIsNeedResourcesForWorking;
					}
					versionIsNeedResourcesForWorking = Version;
					var result = false;
					foreach( var res in Resources ) {
						var resType = res.Type;
						if ( resType.Unnecessary || resType.IsAsLevel ){
							continue;
						}
						if ( Resources.GetValueFactor( res ) < 0.001f && !IsStorageFor( resType ) && !IsProducerFor( res ) ) {
							result = true;
							break;
						}
					}
					return cacheIsNeedResourcesForWorking = result;
				}
			}
			public IList<GamePersonaVisit> SessionVisits => _sessionVisists;
			/// <summary>
			/// Co-workers are picked by a current target with the WORK goal.
			/// </summary>
			public IEnumerable<GamePersonaVisit> SessionCoWorkerVisits => SessionVisits.Where( visit => visit.CurrentTarget?.Goal == Goals.WORK );
			public IList<GamePersonaVisit> VisitQueue => _visitQueue;
			public MiniObjectView View { get; private set; }
			public Vector2Int ViewPosition { get; private set; }
			public StoryStationObject.PlaceKindVariant ViewPlaceKind { get; private set; }
			/// <summary>
			/// The value is passed on to the view only when a view exists.
			/// </summary>
			public float TimeScale { 
				get => _timeScale;
				set {
					if ( View ){
						View.TimeScale = value;
					}	
					_timeScale = value;
				}
			}
			public Vector2? CustomPosition { get; set; }
			/// <summary>
			/// Only objects with capacity that can be placed on the floor go through building.
			/// </summary>
			public bool IsNeedBuild => MaxCapacity > 0 && Type.PlaceKinds.Contains(StoryStationObject.PlaceKindVariant.FLOOR);
			/// <summary>
			/// Only visits in the queue whose session is activated and whose goal is REPAIR count.
			/// </summary>
			public bool IsRepairing => 
				_visitQueue
					.Where( visit => visit.Session.Activated )
					.Any( visit => visit.CurrentTarget?.Goal == Goals.REPAIR );
			public bool IsMoving => _moving;
			/// <summary>
			/// A BUILDING object may move only when it is not placed on the floor. Objects without
			/// a category, and locked objects, never move.
			/// </summary>
			public bool IsAbleToMove =>
			(HasNormalState ||
			State == StationObjectInfoState.NEW ||
			(State == StationObjectInfoState.BUILDING && ViewPlaceKind != StoryStationObject.PlaceKindVariant.FLOOR)) &&
			!IsLockedToMove &&
			Type.Category != null;
			public bool IsAbleToDestroy => !IsMoving && Type.Category != null && !IsLockedToMove && (State == StationObjectInfoState.NORMAL || State == StationObjectInfoState.NEW || State == StationObjectInfoState.BUILDING);
			public bool IsAbleToCancelDestroy => Type.Category != null && State == StationObjectInfoState.NEW_DESTROY;
			/// <summary>
			/// A disabled object never produces. Production also needs a positive production time,
			/// no missing co-worker and no missing resource. DESTROYING counts only when the spec
			/// allows production while destroying.
			/// </summary>
			public bool IsCanProduceAtNow {
				get {
					if ( Disabled ){
						return false;
					}
					return (HasNormalState || State == StationObjectInfoState.NEW_DESTROY || (Type.ProductionSpec.ProductionOnDestroying && State == StationObjectInfoState.DESTROYING)) && Type.ProductionSpec.ProductionTime > 0 && !IsNeedCoWorkerAtNow && !IsNeedResourcesForWorking;
				}
			}
			public GameObjectStats Stats { get; private set; }
			public GameObjectStats TodayStats { get; private set; }
		    #endregion
		}

	}

}
