/*
 * Per-visit behaviour is supplied by a ScriptableObject whose virtual hooks produce a visit's
 * documents, nature, needs, goals, visit days and station controller, and react to its lifecycle
 * (start, visit, accept or reject, station and cabin cycles, wake-up, session end). Expr and
 * Create pair up: Expr writes "@" plus the full type name, and Create drops that first character
 * to instantiate the type, falling back to SimpleVisitScript for a null or empty string. Some
 * generators read each other's results through the visit. GenerateNeeds and DetermineVisitDays
 * read visit.Nature, so the nature from GeneratePersonaNature must be stored on the visit first.
 * The only per-instance state is the last station-cycle date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.AI;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Types;
using Unity.Mathematics;
using UnityEngine;

namespace App.Game.Visit {
    public abstract class AbstractVisitScript : ScriptableObject {
        protected readonly Inject<global::Game.GameFaker> faker;

        /// <summary>
        /// Set by InjectVisit. The hooks below take the visit as a parameter and use that instead.
        /// </summary>
        protected GamePersonaVisit visit;
        
        public static string Expr(AbstractVisitScript visitScript) {
            if (visitScript == null) {
                return null;
            }

            return "@" + visitScript.GetType().FullName;
        }

        public static AbstractVisitScript Create(string expr) {
            // The switch pattern `{ Length: > 0 }` does not match null, so both null and ""
            // produce a SimpleVisitScript. A created type that is not an AbstractVisitScript
            // yields null through the `as` cast.
            AbstractVisitScript visitScript = Dispatcher.Apply(() => {
                return expr switch {
                    { Length: > 0 } => CreateInstance(expr.Substring(1)) as AbstractVisitScript,
                    _ => CreateInstance<SimpleVisitScript>(),
                };
            });

            return visitScript;
        }

        public virtual void InjectVisit(GamePersonaVisit visit) {
            this.visit = visit;
        }

        public virtual void OnDispose() { }

        public virtual PersonaRequestInvalidLevel GetDocInvalidLevel(GamePersonaVisit visit,
            PersonaRequestInvalidLevel originInvalidLevel) {
            return originInvalidLevel;
        }

        public virtual void GenerateDocuments(GamePersonaVisit visit, GameUniverse forUniverse) {
            // Adds one request for each document the universe requires for the visit's race, in
            // shuffled order.
            foreach (StoryDocument docSpec in forUniverse.FindRequiredDocumentsFor(visit.Race).Randomized()) {
                visit.Documents.Add(new PersonaDocumentRequest() { Type = docSpec });
            }
        }

        public virtual bool PersonaNatureNotSavable {
            get => false;
        }

        public virtual GamePersonaNature GeneratePersonaNature(GamePersonaVisit visit) {
            GamePersonaNature nature = new GamePersonaNature();

            // The cap counts every species trait, including the Always ones. If there are fewer
            // non-Always traits than the cap, Take returns fewer than requested.
            int traitAmount = Mathf.Min(this.DetermineTraitAmount(visit), visit.Race.Species.Nature.Traits.Length);

            // Traits are assembled in a fixed order: non-primary Always traits, then random
            // optional ones, then primary Always traits. Each is added to the nature in that order
            // further down.
            List<PersonaTrait> traits = visit.Race.Species.Nature.Traits.Where(it => it.Always && !it.Primary)
                .ToList();

            if (traitAmount > 0) {
                traits.AddRange(visit.Race.Species.Nature.Traits.Where(it => !it.Always)
                    .Randomized()
                    .Take(traitAmount));
            }

            traits.AddRange(visit.Race.Species.Nature.Traits.Where(it => it.Always && it.Primary));

            // Any invalid level other than None appends invalid traits in the same pattern. At
            // most one optional invalid trait is picked, and none if every invalid trait is
            // Always.
            if (visit.InvalidLevel != PersonaRequestInvalidLevel.None) {
                traits.AddRange(visit.Race.Species.Nature.InvalidTraits.Where(it => it.Always && !it.Primary));
                
                PersonaTrait randomTrait = visit.Race.Species.Nature.InvalidTraits
                    .Where(it => !it.Always)
                    .Randomized()
                    .FirstOrDefault();
                
                if (randomTrait != null) {
                    traits.Add(randomTrait);
                }

                traits.AddRange(visit.Race.Species.Nature.InvalidTraits.Where(it => it.Always && it.Primary));
            }

            // A character flagged WithoutDefaultTraits gets none of the generated traits, only its
            // own Traits list. A null list is skipped.
            if (visit.Character) {
                if (!visit.Character.WithoutDefaultTraits) {
                    traits.ForEach(it => { nature.AddTrait(it, visit); });
                }

                visit.Character.Traits?.ForEach(it => { nature.AddTrait(it, visit); });
            } else {
                traits.ForEach(it => { nature.AddTrait(it, visit); });
            }

            return nature;
        }

        public virtual GameResources GenerateNeeds(GamePersonaVisit visit, GameUniverse forUniverse) {
            GameResources result = new GameResources();
            
            visit.Race.Species.Data.Resources.ForEach(it => {
                int val = 0;
                // When min < max, one is added to max for the upper bound, as DetermineVisitDays
                // does. For min >= max the larger value is used, so min 5 and max 3 gives 5.
                if (it.Value.min < it.Value.max) {
                    val = GameRandom.Default.Range(it.Value.min, it.Value.max + 1);
                } else {
                    val = Mathf.Max(it.Value.min, it.Value.max);
                }

                result.GetOrCreate(it.Type).Set(val, result);
            });

            // Initial resources from the nature overwrite the species value for the same type.
            foreach (var resource in visit.Nature.GetInitialResources()) {
                result.GetOrCreate(resource.Type).Set(resource.Value, result);
            }

            ConcurrentHashSet<StoryResource> unlockedResources = forUniverse.UnlockedResources;
            // Resource types the universe has not unlocked are dropped from the result.
            result.SetOnlyTypes(unlockedResources);

            return result;
        }

        public virtual AbstractStationVisitController CreateStationController(GamePersonaVisit visit) {
            // A character's MiniControllerClass is resolved by name through Type.GetType. The
            // class needs a public constructor taking the visit, and a type that is not a station
            // controller throws. Without a character or class name, a GuestStationVisitController
            // is used.
            if (visit.Character && !visit.Character.MiniControllerClass.IsEmpty()) {
                Type type = Type.GetType(visit.Character.MiniControllerClass);
                if (type == null) {
                    throw new Exception("Unable to find class: " + visit.Character.MiniControllerClass);
                }

                AbstractStationVisitController stationController =
                    Activator.CreateInstance(type, visit) as AbstractStationVisitController;
                if (stationController != null) {
                    return stationController;
                } else {
                    throw new Exception("Class is not station controller: " + visit.Character.MiniControllerClass);
                }
            }

            return new GuestStationVisitController(visit);
        }

        public virtual AlienRace DetermineRace(AlienRace alienRace) => alienRace;

        public virtual AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit) {
            // A character's goal names are mapped through Goals.FindGoal. An empty or missing list
            // falls through to the default guest goal set.
            if (visit.Character && visit.Character.Goals is { Length: > 0 }) {
                return visit.Character.Goals.Select(Goals.FindGoal).ToArray();
            }

            return new[] {
                Goals.INTERACT,
                Goals.INTERACT_BUREAUCRACY,
                Goals.INTERACT_NEAR,
                Goals.SLEEP,
                Goals.WAIT,
                Goals.WAIT_SEAT,
                Goals.EXIT,
                Goals.IDLE_WALK,
                Goals.IDLE_SEAT,
                Goals.DETECT_GARBAGE,
                Goals.BREAK_SESSION_AFTER,
                Goals.TALK,
                Goals.CALL_TO_TALK,
                Goals.GO_TO_ISOLATION,
                Goals.ESCAPE_FROM_STATION,
            };
        }

        public virtual int DetermineTraitAmount(GamePersonaVisit visit) => 2;

        /// <summary>
        /// Priority order: the character's fixed days, then -1 for an infinite species stay, then
        /// the fixed value when min equals max, and otherwise a random value adjusted by the
        /// nature.
        /// </summary>
        public virtual int DetermineVisitDays(GamePersonaVisit visit) {
            if (visit.Character) {
                return visit.Character.VisitDays;
            }

            if (visit.Race.Species.Nature.VisitDaysInfinity) {
                return -1;
            }

            if (visit.Race.Species.Nature.VisitDays.min == visit.Race.Species.Nature.VisitDays.max) {
                return visit.Race.Species.Nature.VisitDays.max;
            }

            int visitDays =
                GameRandom.Default.Range(visit.Race.Species.Nature.VisitDays.min, visit.Race.Species.Nature.VisitDays.max + 1);
            return visit.Nature.DetermineVisitDays(visitDays);
        }

        public virtual StoryCharacter DetermineCharacter(StoryCharacter storyCharacter) => storyCharacter;

        public virtual void OnStartVisit(GamePersonaVisit visit) { }

        public virtual bool OnVisit(GamePersonaVisit visit) => true;

        public virtual void OnFinishedVisit(GamePersonaVisit visit, bool accepted) { }

        /// <summary>
        /// Date of the last applied station cycle. It is null until the first OnStationCycle call.
        /// </summary>
        GameDate? lastCycleDate;

        public virtual void OnStationCycle(GamePersonaVisit visit, GameUniverse universe) {
            // The first call only records the current date, so no time effects are applied for the
            // period before it.
            if (lastCycleDate == null) {
                lastCycleDate = universe.Now;
                return;
            }
            
            ConcurrentHashSet<StoryResource> unlockedResources = universe.UnlockedResources;

            // TIME_EFFECT is applied once per whole hour reported. For example, a difference of 3
            // applies it three times before the block-level effects. When the difference is 0, the
            // stored date stays put, so partial hours accumulate across calls.
            int hoursPassed = universe.Now.DiffInHours(lastCycleDate.Value);
            if (hoursPassed > 0) {
                for (int i = 0; i < hoursPassed; i++) {
                    visit.Nature.ApplyEffects(visit.Resources,
                        PersonaTraitEffectKind.TIME_EFFECT, null, true, null,
                        new GameResourceChangeLogRequest(visit.ResourcesChangeLog, "visit.time.effect"));
                }

                visit.Nature.ApplyBlockLevelEffects(visit);
                // Effects may introduce resource types, which are then restricted to the unlocked
                // ones again.
                visit.Resources.SetOnlyTypes(unlockedResources);
                lastCycleDate = universe.Now;
            }
        }

        public virtual void OnCabinCycle(GamePersonaVisit visit, GameUniverse universe, float timeLeft) { }

        public virtual bool OnStartReject(GamePersonaVisit visit) => true;

        public virtual bool OnStartAccept(GamePersonaVisit visit) => true;

        public virtual void WakeUp(GamePersonaVisit visit, GameUniverse universe) { }

        public virtual void OnAfterEndSession(GamePersonaVisit gamePersonaVisit,
            GameSpaceStation.StationObjectInfo objectInfo,
            GameResources givenResources, GameResources givenObjectResources) { }

        public virtual int GetSessionTimeFor(GamePersonaVisit visit,
            GameSpaceStation.StationObjectInfo objectInfo) {
            // The nature adjusts the object's base session time.
            return visit.Nature.DetermineSessionTime(objectInfo, objectInfo.GetSessionTime());
        }
    }
}
