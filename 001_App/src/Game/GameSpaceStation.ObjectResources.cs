/*
 * Computes the resource, time and ownership figures for one placed station object by layering its
 * type's base specs with modifiers. Production and session effects start from the type's
 * ProductionSpec or SessionSpec. When the type's WorkSpec is enabled, each co-worker visit's
 * nature then applies work trait effects, and an optional context visit applies its own trait kind
 * last. Session requirements, time and effects also add in modificator objects and the block
 * variant, unless the type ignores modificators or is itself a modificator. The rest supplies
 * inspection text, save data, owner restoration after load, catch-up on sleep and distance between
 * objects.
 */
namespace App.Game {
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using App.BehaviourX;
	using App.DataTypes.Story;
	using App.DataTypes.Story.StationObject;
	using App.DataTypes.Support;
	using App.DataTypes.Trait;
	using App.DB;
	using Common.DI;
	using Common.Ext;
	using Common.Input;
	using Common.Types;
	using Common.Unity;
	using Common.Unity.Ext;
	using App.DB.Data;
	using App.DB.Support;
	using App.Game.Station;
	using App.Game.Support;
	using App.Game.Visit;
	using App.Game.Visit.Goal;
	using App.Game.World.System;
	using UnityEngine;

	public partial class GameSpaceStation {
		public partial class StationObjectInfo : IInspectable, IWithHudPositions, IGridValue, ILoadableData<GameSpaceStationData.StationObjectData>, ICameraMoveable, IGameWorldEntityHolder, IStationInterestPointOwner {

			/// <summary>
			/// Adds into outResources rather than replacing it, so a reused buffer keeps its
			/// earlier values unless cleared. The order is base production effects, then each
			/// co-worker's work-production traits, then protagonist effects only when
			/// withProtagonist is set.
			/// </summary>
			public void ExtractProductionEffects(GameResources outResources, bool withProtagonist = false) {
				outResources.Inc(Type.ProductionSpec.ResourceEffects);
				
				if (Type.WorkSpec.Enabled) {
					foreach (var visit in SessionCoWorkerVisits) {
						visit.Nature.ApplyEffects(outResources, PersonaTraitEffectKind.WORK_PRODUCTION_EFFECT, this);
					}
				}
				if (withProtagonist) {
					ExtractProductionProtagonistEffects(outResources);
				}
			}

			/// <summary>
			/// Copies only the resources listed in SessionProductionEffects, taken from the type's
			/// base session object effects; with a null context no co-worker or visitor traits
			/// apply. Listed resources missing from those effects are skipped.
			/// </summary>
			public void ExtractProductionSessionEffects(GameResources outResources) {
				if (Type.ProductionSpec.SessionProductionEffects.Count > 0) {
					var allEffects = GetSessionObjectEffects(null);
					foreach (var storyResource in Type.ProductionSpec.SessionProductionEffects) {
						if (allEffects.TryGet(storyResource, out var resource)) {
							outResources.Inc(storyResource, resource.Value);
						}
					}			
				}
			}
			/// <summary>
			/// Base production effects only, without the co-worker trait changes that
			/// ExtractProductionEffects applies.
			/// </summary>
			GameResources GetProductionRealEffects() {
				return Type.ProductionSpec.ResourceEffects;
			}

			// ignore situation when production cost was already extracted and two times decreased
			bool HasProductionNeeds() {
				foreach (var effect in Type.ProductionSpec.ResourceEffects) {
					// A negative effect is a cost, so an effect of -3 needs 3 units, checked first
					// against this object's own Resources.
					if (effect.Value < 0 && !Resources.Has(effect.Type, effect.Value * -1)) {
						// Fails only when a protagonist exists and also lacks the amount; with no
						// protagonist the nullable result is null, the comparison with false is
						// false, and the cost counts as met.
						if (Deps.Protagonist.GetOrDefault?.Resources.Has(effect.Type, effect.Value * -1) == false) {
							return false;
						}
					}
				}

				return true;
			}

			public GameResources GetBuildCost() {
				return GameCosts.Of(Type);
			}

			public GameResources GetDestroyProfit() {
				return GetDestroyProfit(State);
			}

			/// <summary>
			/// Inventoriable types refund nothing. Otherwise the refund is the full build cost when
			/// NEW, half while BUILDING and a quarter in any other state, e.g. a cost of 40 gives
			/// 40, 20 or 10.
			/// </summary>
			public GameResources GetDestroyProfit(StationObjectInfoState state) {
				if (Type.Inventoriable) {
					return new();
				}
				var output = GetBuildCost();
				if (state != StationObjectInfoState.NEW) {
					output.Mul(state == StationObjectInfoState.BUILDING ? 0.5f : 0.25f);
				}
				return output;
			}

			public bool IsStorage() {
				return Type.StorageSpec.Resources.Count > 0;
			}

			public bool IsStorageFor(StoryResource resource) {
				return Type.StorageSpec.Has(resource);
			}

			public IReadOnlyList<StoryResource> GetStorageResources() {
				return Type.StorageSpec.Resources;
			}

			public bool IsConsumerFor(GameResource resource) {
				if (resource == null) {
					return false;
				}

				return IsConsumerFor(resource.Type);
			}

			/// <summary>
			/// A resource counts as consumed when either the base session object effects or the
			/// production effects give it a negative value; a null resource is never consumed.
			/// </summary>
			public bool IsConsumerFor(StoryResource resource) {
				if (resource == null) {
					return false;
				}

				if (GetSessionObjectEffects().TryGet(resource, out var sessionEffect) && sessionEffect.Value < 0) {
					return true;
				}

				if (GetProductionEffects().TryGet(resource, out var productionEffect) && productionEffect.Value < 0) {
					return true;
				}

				return false;
			}

			/// <summary>
			/// True if any resource is positive in either the production effects or the base
			/// session object effects.
			/// </summary>
			public bool IsProducer() {
				return GetProductionEffects().Any(it => it.Value > 0)
					   || GetSessionObjectEffects().Any(it => it.Value > 0);
			}

			public bool IsProducerFor(GameResource resource) {
				if (resource == null) {
					return false;
				}
				return IsProducerFor(resource.Type);
			}

			/// <summary>
			/// Answers the producer question using effects that include co-worker traits, via the
			/// Extract methods. The optional blank buffer is cleared and reused so repeated calls
			/// need not allocate. It is cleared again between the production and session checks so
			/// the two sets are not summed.
			/// </summary>
			public bool ExtractIsProducerFor(StoryResource resource, GameResources blank = null) {
				if (resource == null) {
					return false;
				}

				if (blank == null) {
					blank = new ();
				} else {
					blank.Clear();
				}
				ExtractProductionEffects(blank);
				if (blank.TryGet(resource, out var productionEffect) && productionEffect.Value > 0) {
					return true;
				}
				blank.Clear();
				ExtractSessionObjectEffects(blank);
				if (blank.TryGet(resource, out var sessionEffect) && sessionEffect.Value > 0) {
					return true;
				}
				return false;;
			}

			/// <summary>
			/// Unlike ExtractIsProducerFor, if the resource appears in production effects with a
			/// non-positive value this returns false without looking at session effects.
			/// </summary>
			[Obsolete("Use ExtractProducerFor() instead for save GC")]
			public bool IsProducerFor(StoryResource resource) {
				if (resource == null) {
					return false;
				}

				if (GetProductionEffects().TryGet(resource, out var productionEffect)) {
					return productionEffect.Value > 0;
				}
				if (GetSessionObjectEffects().TryGet(resource, out var sessionEffect)) {
					return sessionEffect.Value > 0;
				}
				return false;
			}

			/// <summary>
			/// Each co-worker's DetermineTime receives the previous result, so trait changes chain
			/// in SessionCoWorkerVisits order.
			/// </summary>
			public int GetProductionTime() {
				var time = Type.ProductionSpec.ProductionTime;
				
				
				if (Type.WorkSpec.Enabled) {
					foreach (var visit in SessionCoWorkerVisits) {
						time = visit.Nature.DetermineTime(this, time, PersonaTraitEffectKind.WORK_PRODUCTION_TIME);
					}
				}
				return time;
			}

			/// <summary>
			/// True if the type itself has minimum requirements. When modificators apply and the
			/// object sits in a block, any modificator object or the block variant having them also
			/// counts, matching what GetSessionResourceEffectMinRequires would sum.
			/// </summary>
			public bool HasSessionResourceEffectMinRequires(GamePersonaVisit contextVisit = null) {
				if (Type.SessionSpec.ResourceEffectMinRequires.IsNotEmpty()) {
					return true;
				}
				if (!Type.SessionSpec.IgnoreModificators && !Type.SessionSpec.Modificator && Block != null) {
					foreach (var modificatorObject in SessionModificatorObjects) {
						if (modificatorObject.Type.SessionSpec.ResourceEffectMinRequires.IsNotEmpty()) {
							return true;
						}
					}
					if (Block.Variant.SessionModificatorSpec.ResourceEffectMinRequires.IsNotEmpty()) {
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Sums own, modificator and block-variant minimums; e.g. own 2 energy plus a
			/// modificator's 1 energy gives 3.
			/// </summary>
			public GameResources GetSessionResourceEffectMinRequires(GamePersonaVisit contextVisit = null) {
				var output = new GameResources(Type.SessionSpec.ResourceEffectMinRequires);
				if (!Type.SessionSpec.IgnoreModificators && !Type.SessionSpec.Modificator && Block != null) {
					foreach (var modificatorObject in SessionModificatorObjects) {
						output.Inc(modificatorObject.Type.SessionSpec.ResourceEffectMinRequires);
					}
					output.Inc(Block.Variant.SessionModificatorSpec.ResourceEffectMinRequires);
				}
				return output;
			}

			/// <summary>
			/// Builds a union in a set, so a resource required by several sources appears once.
			/// </summary>
			public ISet<StoryResource> GetSessionResourceEffectRequires(GamePersonaVisit contextVisit = null) {
				ISet<StoryResource> output = new HashSet<StoryResource>(Type.SessionSpec.ResourceEffectRequires);
				if (!Type.SessionSpec.IgnoreModificators && !Type.SessionSpec.Modificator && Block != null) {
					foreach (var modificatorObject in SessionModificatorObjects) {
						modificatorObject.Type.SessionSpec.ResourceEffectRequires.ForEach(resource => output.Add(resource));
					}
					Block.Variant.SessionModificatorSpec.ResourceEffectRequires.ForEach(resource => output.Add(resource));
				}
				return output;
			}

			/// <summary>
			/// Without a context visit the type's spec value is returned with no co-worker traits.
			/// With one, a new copy gets co-worker work traits first and then the visit's own
			/// temporary-effect traits.
			/// </summary>
			public GameResources GetTemporarySessionObjectEffects(GamePersonaVisit contextVisit = null) {
				if (contextVisit != null) {
					var result = new GameResources(Type.SessionSpec.TemporaryObjectResourceEffects);
					
					if (Type.WorkSpec.Enabled) {
						foreach (var visit in SessionCoWorkerVisits) {
							visit.Nature.ApplyEffects(result, PersonaTraitEffectKind.WORK_TEMPORARY_SESSION_OBJECT_EFFECT, this);
						}
					}
					
					contextVisit.Nature.ApplyEffects(result, PersonaTraitEffectKind.TEMPORARY_SESSION_OBJECT_EFFECT, this);
					return result;
				}
				return Type.SessionSpec.TemporaryObjectResourceEffects;
			}

			/// <summary>
			/// With a null context this returns the type's base effects with no co-worker traits.
			/// By contrast, ExtractSessionObjectEffects with a null context still applies co-worker
			/// work traits.
			/// </summary>
			public GameResources GetSessionObjectEffects(GamePersonaVisit contextVisit = null) {
				if (contextVisit != null) {
					var result = new GameResources();
					ExtractSessionObjectEffects(result, contextVisit);
					return result;
				} else {
					return Type.SessionSpec.ObjectResourceEffects;
				}
			}

			public void ExtractSessionObjectEffects(GameResources outResources, GamePersonaVisit contextVisit = null) {
				outResources.Inc(Type.SessionSpec.ObjectResourceEffects);
				if (Type.WorkSpec.Enabled) {
					foreach (var visit in SessionCoWorkerVisits) {
						visit.Nature.ApplyEffects(outResources, PersonaTraitEffectKind.WORK_SESSION_OBJECT_EFFECT, this);
					}
				}
				contextVisit?.Nature.ApplyEffects(outResources, PersonaTraitEffectKind.SESSION_OBJECT_EFFECT, this);
			}

			/// <summary>
			/// A disabled session yields empty effects. Otherwise the base effects are copied, then
			/// modificator objects and the block variant are added, then other block session visits
			/// apply modifier traits. Co-workers apply work traits next, and the context visit
			/// applies its session traits last.
			/// </summary>
			public GameResources GetSessionResourceEffects(bool withVisitorModifications = true, GamePersonaVisit contextVisit = null) {
				if (!Type.SessionSpec.Enabled) {
					return new GameResources();
				}

				var effects = new GameResources(Type.SessionSpec.ResourceEffects);
				if (!Type.SessionSpec.IgnoreModificators && !Type.SessionSpec.Modificator) {
					var modifiers = SessionModificatorObjects.ToArray();
					foreach (var modifier in modifiers) {
						effects.Inc(modifier.Type.SessionSpec.ResourceEffects);
					}

					if (Block != null) {
						effects.Inc(Block.Variant.SessionModificatorSpec.ResourceEffects);
					}
				}
				if (withVisitorModifications && !Type.SessionSpec.Modificator) {
					Block?.SessionVisits.ForEach(visit => {
						// The context visit is skipped here because its traits are applied
						// separately as SESSION_EFFECT at the end.
						if (visit == contextVisit) return;
						visit.Nature.ApplyEffects(effects, PersonaTraitEffectKind.SESSION_MODIFICATOR, this);
					});
				}
	
				if (Type.WorkSpec.Enabled) {
					foreach (var visit in SessionCoWorkerVisits) {
						visit.Nature.ApplyEffects(effects, PersonaTraitEffectKind.WORK_SESSION_EFFECT, this);
					}
				}
				contextVisit?.Nature.ApplyEffects(effects, PersonaTraitEffectKind.SESSION_EFFECT, this);
				return effects;
			}

			/// <summary>
			/// A modificator reports only its own time. Otherwise modifiers add on, e.g. 30 plus a
			/// modificator's 10 plus a block variant's -5 gives 35.
			/// </summary>
			public int GetSessionTime() {
				var output = Type.SessionSpec.SessionTime;
				if (Type.SessionSpec.Modificator) {
					return output;
				}

				if (!Type.SessionSpec.IgnoreModificators) {
					foreach (var modifierObject in SessionModificatorObjects) {
						output += modifierObject.Type.SessionSpec.SessionTime;
					}

					if (Block != null) {
						output += Block.Variant.SessionModificatorSpec.SessionTime;
					}
				}

				return output;
			}

			/// <summary>
			/// Inspection stays available until the object is disposed.
			/// </summary>
			public bool IsAbleToInspect() {
				return !_disposed;
			}

			public IInspectable GetInspectable() {
				return this;
			}

			public string GetInspectedTitle() {
				return Type.Title;
			}

			public string GetInspectedDescription() {
				return Type.Description;
			}

			public Sprite GetInspectedImage() {
				return Type.Sprite;
			}

			/// <summary>
			/// Owners are stored as visit uids, which PostLoadData resolves back to visits after
			/// loading.
			/// </summary>
			public GameSpaceStationData.StationObjectData ToData() {
				return new GameSpaceStationData.StationObjectData {
					Uid = Uid,
					Age = Age,
					Disabled = Disabled,

					Object = Type,
					Broken = IsBroken,
					State = State,
					Priority = Priority,

					CustomPosition = CustomPosition,
					PlaceWhere = PlaceWhere,
					ViewPosition = ViewPosition,
					ViewPlaceKind = ViewPlaceKind,
					ViewHorizontalFlipped = ViewHorizontalFlipped,
					ViewVerticalFlipped = ViewVerticalFlipped,

					Resources = Resources,
					BuildTimePassed = BuildTimePassed,
					CustomBuildTime = CustomBuildTime,

					Owners = _owners.Select(visit => visit.Uid).ToList(),

					Stats = Stats.ToData(),
					TodayStats = TodayStats.ToData(),

					Tags = tags.ToList(),
					LockToMove = lockToMove.ToList(),
					LockToService = lockToService.ToList(),

					WorldEntity = WorldEntity,

					ColorSchemaSelected = ColorSchema?.SelectedVariants
				};
			}

			public object GetPositionForCameraTarget() {
				return this.View;
			}

			public override string ToString() {
				return $"{{ type={Type.Name} at {ViewPosition} in block={Block?.Type.Name} uid={Uid} state={State} }}";
			}

			#region IWithHudPositions

			/// <summary>
			/// Reads view or input values through Dispatcher.Apply, and falls back to the cursor
			/// world position when the object has no view.
			/// </summary>
			public Vector2 GetHudPosition() {
				if (this.View != null) {
					return Dispatcher.Apply(() => this.View.HudTopPosition);
				} else {
					return Dispatcher.Apply(() => UniInput.CursorWorldPosition);
				}
			}

			#endregion

			#region Owners

			/// <summary>
			/// Clears owners first so reloading does not duplicate them. Uids that do not resolve
			/// are logged and dropped, and without a registered GameUniverseMigration the owners
			/// stay empty.
			/// </summary>
			public void PostLoadData(GameSpaceStationData.StationObjectData objectData) {
				_owners.Clear();
				if (objectData.Owners?.Count > 0 && Dependency.TryGet<GameUniverseMigration>(out var migration)) {
					objectData.Owners.ForEach(uid => {
						if (migration.TryGetVisitByUid(uid, out var visit)) {
							_owners.Add(visit);
						} else {
							Debug.LogWarning("Failed to find visit by uid " + uid);
						}
					});
				}
			}

			public bool IsOwner(GamePersonaVisit visit) {
				return _owners.Contains(visit);
			}

			public bool HasOwners() {
				return _owners.Count > 0;
			}

			public bool HasOwner(Func<GamePersonaVisit, bool> accept) {
				foreach (var visit in _owners) {
					if (accept(visit)) {
						return true;
					}
				}

				return false;
			}

			#endregion

			#region Sleep

			/// <summary>
			/// Catches up after elapsed minutes: today's stats reset, then build progress advances,
			/// then production.
			/// </summary>
			public void Sleep(int diffInMinutes) {
				TodayStats.Reset();
				BuildByTimeLeft(diffInMinutes);
				ProduceByTimeLeft(diffInMinutes);
			}

			#endregion

			/// <summary>
			/// Returns the first session visit whose current goal is WORK, or null if none.
			/// </summary>
			public GamePersonaVisit FindCoworkerVisit() {
				return SessionVisits.FirstOrDefault(visit => visit.CurrentTarget?.Goal == Goals.WORK);
			}

			/// <summary>
			/// Returns int.MaxValue when either object lacks a world position, so such pairs read
			/// as farthest. Otherwise the distance is rounded to whole pixels, e.g. 1.5 units at
			/// 100 pixels per unit gives 150.
			/// </summary>
			public float DistanceTo(StationObjectInfo otherObject) {
				if (!this.WorldPosition.HasValue || !otherObject.WorldPosition.HasValue) {
					return int.MaxValue;
				}
				
				return Mathf.RoundToInt(Vector2.Distance(this.WorldPosition.Value, otherObject.WorldPosition.Value) * VectorExtension.PixelPerUnit);
			}
		}
	}
}
