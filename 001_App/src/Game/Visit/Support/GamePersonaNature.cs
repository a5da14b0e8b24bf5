/*
 * Holds one visitor's traits, goals, tags and trait countdowns, and turns the effects listed on
 * the traits into answers about goals, times, resources and which station blocks, objects and
 * review reasons the visitor ignores. Adding or removing a trait updates the trait list and its
 * set together and clears the lazily built caches. With a visit context, adding a trait also
 * applies the trait's effects to that visit right away, and removing one takes some of them back.
 * Tick counts down timed traits and removes those whose count has run out. ToData and the data
 * constructor carry goals, traits and countdowns across a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Rating;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.DB.Data;
using App.DB.Support;
using App.Game.Visit.Goal;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using UnityEngine;

namespace App.Game.Visit.Support
{
    public class GamePersonaNature : ILoadableData<GamePersonaNatureData>
    {
        /// <summary>
        /// Skips traits flagged Hidden; HasTrait and Traits still see them.
        /// </summary>
        public IEnumerable<PersonaTrait> PublicTraits => traits.Where(trait => !trait.Hidden);
        
        public IEnumerable<PersonaTrait> Traits => traits;

        public IEnumerable<AbstractStationGoal> Goals => goals;
        
        /// <summary>
        /// Cached array of goals not in the disabled set, highest Weight first. OrderByDescending
        /// is stable, so goals of equal weight keep their list order. Every goal change sets the
        /// cache to null. Unlike IsGoalEnabled, this list does not drop goals named by an
        /// IGNORE_GOAL effect.
        /// </summary>
        public IEnumerable<AbstractStationGoal> EnabledGoals
        {
            get
            {
                if (enabledGoalsCache != null)
                {
                    return enabledGoalsCache;
                }
                return enabledGoalsCache = goals.Where(goal => !disabledGoals.Contains(goal)).OrderByDescending(goal => goal.Weight).ToArray();
            }
        }
        
        /// <summary>
        /// Subset of EnabledGoals without the Manually flag, in the same weight order, cached and
        /// cleared alongside it.
        /// </summary>
        public IEnumerable<AbstractStationGoal> EnabledAutoGoals
        {
            get
            {
                if (enabledAutoGoalsCache != null)
                {
                    return enabledAutoGoalsCache;
                }
                return enabledAutoGoalsCache = EnabledGoals.Where(goal => !goal.Manually).OrderByDescending(goal => goal.Weight).ToArray();
            }
        }

        /// <summary>
        /// Union of every trait's home objects, built on first use. AddTrait and RemoveTrait set
        /// the backing field to null so the next read rebuilds it.
        /// </summary>
        private ISet<StoryStationObject> HomeObjects => homeObjects ??= new HashSet<StoryStationObject>(traits.SelectMany(trait => trait.HomeObjects));

        /// <summary>
        /// Flattens the effects of all current traits in trait order and is evaluated anew on each
        /// enumeration.
        /// </summary>
        private IEnumerable<PersonaTraitEffect> TraitEffects => traits.SelectMany(trait => trait.Effects);

        /// <summary>
        /// Ordered trait list. Order matters: the two-trait cap drops the earliest entries, and the
        /// last matching trait wins in DetermineChanceToOut and DetermineWaitTime.
        /// </summary>
        private readonly List<PersonaTrait> traits = new List<PersonaTrait>();
        /// <summary>
        /// Mirror of traits for constant-time lookup. Every add or remove touches both collections
        /// so they stay in step.
        /// </summary>
        private readonly ISet<PersonaTrait> traitsAsSet = new HashSet<PersonaTrait>();
        private readonly List<AbstractStationGoal> goals = new List<AbstractStationGoal>();
        private readonly ISet<AbstractStationGoal> disabledGoals = new HashSet<AbstractStationGoal>();
        /// <summary>
        /// Per-key memo of IsIgnoredBlock. It and the two memos below are cleared whenever the
        /// trait list changes.
        /// </summary>
        private readonly IDictionary<StoryStationBlock, bool> cacheIgnoredBlocks = new Dictionary<StoryStationBlock, bool>();
        private readonly IDictionary<StoryStationObject, bool> cacheIgnoredObjects = new Dictionary<StoryStationObject, bool>();
        private readonly IDictionary<RatingReviewReason, bool> cacheIgnoredReviewReasons = new Dictionary<RatingReviewReason, bool>();
        /// <summary>
        /// Lowercased tags gathered from traits. AddTrait only ever adds to this set.
        /// </summary>
        private readonly ISet<string> tags = new HashSet<string>();
        /// <summary>
        /// Remaining count per timed trait. Each Tick lowers it by one, and the trait is removed
        /// once the count is zero or less.
        /// </summary>
        private readonly IDictionary<PersonaTrait, int> expiringForTraits = new Dictionary<PersonaTrait, int>();
        
        private ISet<StoryStationObject> homeObjects;
        private AbstractStationGoal[] enabledGoalsCache;
        private AbstractStationGoal[] enabledAutoGoalsCache;

        public GamePersonaNature()
        {
        }
        
        /// <summary>
        /// Null entries in the saved traits and goals are dropped. The set is filled from the
        /// filtered list so both collections match. A missing countdown list leaves no timed
        /// traits.
        /// </summary>
        public GamePersonaNature(GamePersonaNatureData data)
        {
            traits = new List<PersonaTrait>(data.Traits.Where(it => it != null));
            foreach (var trait in traits)
            {
                traitsAsSet.Add(trait);    
            }
            goals = new List<AbstractStationGoal>(data.Goals.Where(it => it != null));
            if (data.ExpiringForTraits != null)
            {
                foreach (var expiring in data.ExpiringForTraits)
                {
                    expiringForTraits[expiring.Trait] = expiring.Expiring;
                }
            }
        }

        /// <summary>
        /// A goal counts as enabled only when it is held, not disabled, and no current trait has an
        /// IGNORE_GOAL effect whose code equals the goal's Name.
        /// </summary>
        public bool IsGoalEnabled(AbstractStationGoal goal)
        {
            if (disabledGoals.Contains(goal))
            {
                return false;
            }
            if (!goals.Contains(goal))
            {
                return false;
            }
            foreach (var traitEffect in TraitEffects)
            {
                if (traitEffect.EffectKind == PersonaTraitEffectKind.IGNORE_GOAL && string.Equals(goal.Name, traitEffect.EffectCode))
                {
                    return false;
                }         
            }
            return true;
        }
        
        /// <summary>
        /// Goals the visitor does not hold are ignored. Otherwise the disabled set is toggled and
        /// both goal caches are reset so the next read reflects it.
        /// </summary>
        public void SetGoalEnabled(AbstractStationGoal goal, bool enabled)
        {
            if (goals.Contains(goal))
            {
                if (enabled)
                {
                    disabledGoals.Remove(goal);
                }
                else
                {
                    disabledGoals.Add(goal);
                }
                enabledGoalsCache = null;
                enabledAutoGoalsCache = null;
            } 
        }

        /// <summary>
        /// Null and duplicate goals are ignored, so each goal appears at most once in the list.
        /// </summary>
        public void AddGoal(AbstractStationGoal goal)
        {
            if (goal == null)
            {
                return;
            }
            if (!goals.Contains(goal))
            {
                goals.Add(goal);
                enabledGoalsCache = null;
                enabledAutoGoalsCache = null;
            }
        }
        
        /// <summary>
        /// Caches are reset even when the goal was not in the list.
        /// </summary>
        public void RemoveGoal(AbstractStationGoal goal)
        {
            if (goal != null)
            {
                goals.Remove(goal);
                enabledGoalsCache = null;
                enabledAutoGoalsCache = null;
            }
        }
        
        /// <summary>
        /// Resolves the name through Goal.Goals.FindGoal; the AddGoal overload above then discards
        /// a null result.
        /// </summary>
        public void AddGoal(string name)
        {
            if (name == null)
            {
                return;
            }
            AddGoal(Goal.Goals.FindGoal(name));
        }

        public void RemoveGoal(string name)
        {
            if (name == null)
            {
                return;
            }
            // The looked-up goal is removed directly from the list, and caches are reset whether
            // or not anything was removed.
            goals.Remove(Goal.Goals.FindGoal(name));
            enabledGoalsCache = null;
            enabledAutoGoalsCache = null;
        }

        /// <summary>
        /// Returns 0 both for null and for a trait without a countdown, so callers cannot tell "no
        /// countdown" from "expired".
        /// </summary>
        public int GetExpiringForTrait(PersonaTrait trait)
        {
            if (trait == null)
            {
                return 0;
            }
            if (!expiringForTraits.TryGetValue(trait, out var value))
            {
                return 0;
            }
            return value;
        }
        
        /// <summary>
        /// Overwrites the countdown, but only for a held trait, so countdowns never start for
        /// traits the visitor lacks.
        /// </summary>
        public void SetExpiringForTrait(PersonaTrait trait, int minutes)
        {
            if (trait == null)
            {
                return;
            }
            if (HasTrait(trait))
            {
                expiringForTraits[trait] = minutes;
            }
        }
        
        /// <summary>
        /// Extends the countdown; a missing entry counts as 0. For example, 5 left plus 10 gives
        /// 15. As with Set, only a held trait gets an entry.
        /// </summary>
        public void AddExpiringForTrait(PersonaTrait trait, int minutes)
        {
            if (trait == null)
            {
                return;
            }
            if (HasTrait(trait))
            {
                expiringForTraits[trait] = GetExpiringForTrait(trait) + minutes;
            }
        }

        public void ClearExpiringForTrait(PersonaTrait trait)
        {
            if (trait == null)
            {
                return;
            }
            expiringForTraits.Remove(trait);
        }

        /// <summary>
        /// True when any trait listed in the given trait's ConflictTraits is currently held; a null
        /// conflict list means no conflicts.
        /// </summary>
        public bool HasConflictFor(PersonaTrait trait)
        {
            if (trait == null)
            {
                return false;
            }
            return trait.ConflictTraits != null && trait.ConflictTraits.Any(HasTrait);
        }

        /// <summary>
        /// Looks the trait up by name through the story universe. When that yields null, nothing is
        /// added.
        /// </summary>
        public void AddTrait(string trait, GamePersonaVisit context, int expiringTime = 0)
        {
            var personaTrait = Deps.StoryUniverse.Apply(it => it.GetTrait(trait));
            if (personaTrait != null)
            {
                AddTrait(personaTrait, context, expiringTime);
            }
        }
        
        /// <summary>
        /// A trait already held is a no-op, so its effects are not applied twice and its countdown
        /// is not extended.
        /// </summary>
        public void AddTrait(PersonaTrait trait, GamePersonaVisit context, int expiringTime = 0)
        {
            if (trait == null || traitsAsSet.Contains(trait))
            {
                return;
            }
            
            // Conflicting traits are removed from both collections before the new one is added, so
            // a trait and its conflicts are never held together. Their effects are not reverted
            // here.
            if (trait.ConflictTraits != null)
            {
                foreach (var conflictTrait in trait.ConflictTraits)
                {
                    traits.Remove(conflictTrait);
                    traitsAsSet.Remove(conflictTrait);
                }
            }
            
            traits.Add(trait);
            traitsAsSet.Add(trait);

            // Without a visit context, only the trait list changes. No resources, stay days,
            // goals, documents, tags or data are applied, not even goals, which live on this
            // object.
            if (context != null)
            {
                if (trait.InitialStats != null && trait.InitialStats.Resources.IsNotEmpty())
                {
                    context.Resources.Inc(trait.InitialStats.Resources);
                }

                foreach (var traitEffect in trait.Effects)
                {
                    if (traitEffect.EffectKind == PersonaTraitEffectKind.STAY_ON_STATION)
                    {
                        // VALUE adds a fixed number of days. FACTOR adds a share of the current
                        // days, cut toward zero by the int cast: 10 days with factor 0.25 adds 2.
                        switch (traitEffect.EffectKindChange)
                        {
                            case PersonaTraitEffectKindChange.VALUE:
                                context.AddVisitDays(traitEffect.EffectValue);
                                break;
                            case PersonaTraitEffectKindChange.FACTOR:
                                context.AddVisitDays((int) (context.VisitDays * traitEffect.EffectFactor));
                                break;
                        }
                    }
                    else if (traitEffect.EffectKind == PersonaTraitEffectKind.GOAL)
                    {
                        AddGoal(traitEffect.EffectCode);
                    }
                    else if (context.Result != null && traitEffect.EffectKind == PersonaTraitEffectKind.ADD_DOCUMENT)
                    {
                        if (context.Documents.Get(traitEffect.EffectCode) == null)
                        {
                            context.Documents.Add(new PersonaDocumentRequest{Name = traitEffect.EffectCode});
                        }
                    }
                    else if (traitEffect.EffectKind == PersonaTraitEffectKind.TAG)
                    {
                        context.AddTag(traitEffect.EffectCode);
                    }
                    else if (traitEffect.EffectKind == PersonaTraitEffectKind.DATA)
                    {
                        // The stored value is chosen in this order: the effect's resource if set,
                        // then a non-empty string, then a number, which is the factor for FACTOR
                        // effects and the value otherwise.
                        if (traitEffect.EffectResource != null)
                        {
                            context.SetData(traitEffect.EffectCode, traitEffect.EffectResource);
                        }
                        else if (!string.IsNullOrEmpty(traitEffect.EffectString))
                        {
                            context.SetData(traitEffect.EffectCode, traitEffect.EffectString);
                        }
                        else
                        {
                            context.SetData(traitEffect.EffectCode, traitEffect.EffectKindChange == PersonaTraitEffectKindChange.FACTOR ? traitEffect.EffectFactor : traitEffect.EffectValue);
                        }
                    }
                }    
            }

            // Home objects are rebuilt lazily from the new trait list.
            homeObjects = null;
            // Timed traits skip this cap. Otherwise at most two traits that are neither Always nor
            // Hidden remain, and the earliest are dropped first. With traits [A, B(Always), C, D],
            // three count, so A is removed. The new trait is last and is not removed by this loop.
            if (expiringTime <= 0)
            {
                while (traits.Count(it => !it.Always && !it.Hidden) > 2)
                {
                    var firstTrait = traits.Find(it => !it.Always && !it.Hidden);
                    traits.Remove(firstTrait);
                    traitsAsSet.Remove(firstTrait);
                }
            }

            
            // Tags of all current traits are merged in lowercase, matching the lowercase lookup in
            // HasTag.
            foreach (var tag in Traits.SelectMany(personaTrait => personaTrait.Tags))
            {
                tags.Add(tag.ToLower());
            }

            // The trait is new here and has no entry yet, so its countdown becomes exactly
            // expiringTime.
            if (expiringTime > 0)
            {
                AddExpiringForTrait(trait, expiringTime);
            }
            
            // The ignore memos depend on every trait's effects, so they are all invalidated after
            // the list changes.
            cacheIgnoredBlocks.Clear();
            cacheIgnoredObjects.Clear();
            cacheIgnoredReviewReasons.Clear();
        }

        /// <summary>
        /// Removing a trait that is not held still clears its countdown and all caches, and still
        /// runs the effect rollback below.
        /// </summary>
        public void RemoveTrait(PersonaTrait trait, GamePersonaVisit context = null)
        {
            if (trait == null)
            {
                return;
            }
            
            // The trait is taken out before the rollback, so HasEffectCode looks only at the
            // traits that remain.
            traits.Remove(trait);
            traitsAsSet.Remove(trait);
            ClearExpiringForTrait(trait);

            cacheIgnoredObjects.Clear();
            cacheIgnoredBlocks.Clear();
            cacheIgnoredReviewReasons.Clear();
            homeObjects = null;

            // Only GOAL, ADD_DOCUMENT and TAG effects are rolled back, and only when no remaining
            // trait carries an effect of the same kind and code. Goals are removed even without a
            // context. Documents and visit tags need one, so Tick, which passes none, leaves them
            // in place.
            foreach (var traitEffect in trait.Effects)
            {
                if (traitEffect.EffectKind == PersonaTraitEffectKind.GOAL)
                {
                    if (!HasEffectCode(traitEffect))
                    {
                        RemoveGoal(traitEffect.EffectCode);
                    }
                }
                else if (traitEffect.EffectKind == PersonaTraitEffectKind.ADD_DOCUMENT)
                {
                    if (context != null && !HasEffectCode(traitEffect))
                    {
                        var document = context.Documents.Get(traitEffect.EffectCode);
                        context.Documents.Remove(document);
                    }
                }
                else if (traitEffect.EffectKind == PersonaTraitEffectKind.TAG)
                {
                    if (context != null && !HasEffectCode(traitEffect))
                    {
                        context.RemoveTag(traitEffect.EffectCode);
                    }
                }
            }

            // Local helper: reports whether any remaining trait has an effect matching both kind
            // and code, so an effect that another trait also grants survives this removal.
            bool HasEffectCode(PersonaTraitEffect otherEffect)
            {
                var effectCode = otherEffect.EffectCode;
                var effectKind = otherEffect.EffectKind;
                foreach (var personaTrait in traits)
                {
                    foreach (var traitEffect in personaTrait.Effects)
                    {
                        if (traitEffect.EffectKind == effectKind && traitEffect.EffectCode == effectCode)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        
        /// <summary>
        /// The argument is lowercased to match the stored form, so the match ignores case.
        /// </summary>
        public bool HasTag(string tag)
        {
            return tags.Contains(tag.ToLower());
        }

        /// <summary>
        /// The last trait in list order with the flag enabled decides the result; with none, the
        /// default passes through.
        /// </summary>
        public int DetermineChanceToOut(int defaultChance = 100)
        {
            foreach (var personaTrait in traits)
            {
                if (personaTrait.ChanceToOutIfNoOvernightStayEnabled)
                {
                    defaultChance = personaTrait.ChanceToOutIfNoOvernightStay;
                }
            }
            return defaultChance;
        }

        /// <summary>
        /// Sums fixed day changes and factors from every STAY_ON_STATION effect, then adds the
        /// values first and applies the summed factor to that total. For example, 4 days, +2 and
        /// factor 0.5 gives 6, then 6 + 3 = 9. The result is never below 1.
        /// </summary>
        public int DetermineVisitDays(int originalVisitDays)
        {
            var visitDaysFactor = 0f;
            var visitDaysValue = 0;
            foreach (var personaTrait in traits)
            {
                foreach (var traitEffect in personaTrait.Effects)
                {
                    if (traitEffect.EffectKind == PersonaTraitEffectKind.STAY_ON_STATION)
                    {
                        if (traitEffect.EffectKindChange == PersonaTraitEffectKindChange.VALUE)
                        {
                            visitDaysValue += traitEffect.EffectValue;
                        }
                        else
                        {
                            visitDaysFactor += traitEffect.EffectFactor;
                        }
                    }
                }
            }
            originalVisitDays += visitDaysValue;
            originalVisitDays += Mathf.RoundToInt(originalVisitDays * visitDaysFactor);
            if (originalVisitDays < 1)
            {
                originalVisitDays = 1;
            }
            return originalVisitDays;
        }
        
        /// <summary>
        /// First applies this visitor's SESSION_TIME effects. For work objects, it then passes the
        /// running result through each co-worker's WORK_SESSION_TIME effects in turn, so every step
        /// gets its own minimum of 1.
        /// </summary>
        public int DetermineSessionTime(GameSpaceStation.StationObjectInfo objectInfo, int originalSessionTime)
        {
            var sessionTime = DetermineTime(objectInfo, originalSessionTime, PersonaTraitEffectKind.SESSION_TIME);
            if (objectInfo.Type.WorkSpec.Enabled)
            {
                foreach (var visitor in objectInfo.SessionCoWorkerVisits)
                {
                    sessionTime = visitor.Nature.DetermineTime(objectInfo, sessionTime, PersonaTraitEffectKind.WORK_SESSION_TIME);
                }
            }
            return sessionTime;
        }

        /// <summary>
        /// Only effects of the given kind whose block pattern list and object list are empty, null
        /// or contain this object count. Values are summed and added first, then the summed factor
        /// applies to that sum. For example, 10 with -3 and 0.2 gives 7, then 7 + round(1.4) = 8.
        /// The result is never below 1.
        /// </summary>
        public int DetermineTime(GameSpaceStation.StationObjectInfo objectInfo, int originalTime, PersonaTraitEffectKind effectKind)
        {
            var timeFactor = 0f;
            var timeValue = 0;
            foreach (var personaTrait in traits)
            {
                foreach (var traitEffect in personaTrait.Effects)
                {
                    if (traitEffect.EffectKind == effectKind)
                    {
                        if (traitEffect.EffectForStationBlockPatterns == null || traitEffect.EffectForStationBlockPatterns.Length == 0 || 
                            traitEffect.EffectForStationBlockPatterns.Contains(objectInfo.Block.Pattern))
                        {
                            if (traitEffect.EffectForStationObjects == null || traitEffect.EffectForStationObjects.Length == 0 ||
                                traitEffect.EffectForStationObjects.Contains(objectInfo.Type))
                            {
                                if (traitEffect.EffectKindChange == PersonaTraitEffectKindChange.FACTOR)
                                {
                                    timeFactor += traitEffect.EffectFactor;
                                }
                                else
                                {
                                    timeValue += traitEffect.EffectValue;
                                }
                            }
                        }
                    }
                }
            }
            originalTime += timeValue;
            originalTime += Mathf.RoundToInt(originalTime * timeFactor);
            if (originalTime < 1)
            {
                originalTime = 1;
            }
            return originalTime;
        }

        /// <summary>
        /// Builds a fresh resource set from every trait's InitialStats, so the same resource from
        /// several traits is added together.
        /// </summary>
        public GameResources GetInitialResources()
        {
            var counts = new GameResources();
            foreach (var personaTrait in traits)
            {
                if (personaTrait.InitialStats != null)
                {
                    foreach (var resource in personaTrait.InitialStats.Resources)
                    {
                        counts.GetOrCreate(resource.Type).Inc(resource.Value, counts);
                    }
                }
            }
            return counts;
        }

        /// <summary>
        /// True when any current trait has AlwaysStayOnStation.
        /// </summary>
        public bool IsAlwaysOnStation()
        {
            foreach (var personaTrait in traits)
            {
                if (personaTrait.AlwaysStayOnStation)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The answer is memoised per block until the next trait change. The block counts as
        /// ignored when any IGNORE_BLOCK effect lists it.
        /// </summary>
        public bool IsIgnoredBlock(StoryStationBlock block)
        {
            if (cacheIgnoredBlocks.TryGetValue(block, out var value))
            {
                return value;
            }
            
            foreach (var personaTrait in traits)
            {
                foreach (var traitEffect in personaTrait.Effects.Where(traitEffect => traitEffect.EffectKind == PersonaTraitEffectKind.IGNORE_BLOCK))
                {
                    if (traitEffect.EffectForStationBlocks.Any(it => it == block))
                    {
                        return cacheIgnoredBlocks[block] = true;
                    }
                }
            }
            return cacheIgnoredBlocks[block] = false;
        }
        
        public bool IsIgnoredBlockOrObject(StoryStationBlock block, StoryStationObject stationObject)
        {
            // Only the case where both are null is short-circuited. When one is null, only the
            // other is looked up below.
            if (block == null && stationObject == null)
            {
                return false;
            }
            if (block != null && IsIgnoredBlock(block))
            {
                return true;
            }
            if (stationObject != null && IsIgnoredObject(stationObject))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Same memo pattern as IsIgnoredBlock, using IGNORE_REVIEW_REASON effects and their review
        /// reason lists.
        /// </summary>
        public bool IsIgnoreReviewReason(RatingReviewReason reason)
        {
            if (cacheIgnoredReviewReasons.TryGetValue(reason, out var value))
            {
                return value;
            }

            foreach (var personaTrait in traits)
            {
                foreach (var traitEffect in personaTrait.Effects.Where(traitEffect => traitEffect.EffectKind == PersonaTraitEffectKind.IGNORE_REVIEW_REASON))
                {
                    if (traitEffect.EffectForReviewReasons.Any(it => it == reason))
                    {
                        return cacheIgnoredReviewReasons[reason] = true;
                    }
                }
            }
            return cacheIgnoredReviewReasons[reason] = false;
        }
        
        /// <summary>
        /// Two rules apply, and the answer is memoised. First, any IGNORE_OBJECT effect listing the
        /// object makes it ignored. Second, for objects that are not home objects, the ONLY_OBJECT
        /// lists of all traits are merged. If any exist, every object outside that union is
        /// ignored. For example, with ONLY_OBJECT [bar], a gym is ignored and the bar is not.
        /// </summary>
        public bool IsIgnoredObject(StoryStationObject @object)
        {
            if (cacheIgnoredObjects.TryGetValue(@object, out var value))
            {
                return value;
            }
            
            for (var i = 0; i < traits.Count; i++)
            {
                var personaTrait = traits[i];
                for (var j = 0; j < personaTrait.Effects.Count; j++)
                {
                    var traitEffect = personaTrait.Effects[j];
                    if (traitEffect.EffectKind == PersonaTraitEffectKind.IGNORE_OBJECT)
                    {
                        if (traitEffect.EffectForStationObjects.Any(it => it == @object))
                        {
                            return cacheIgnoredObjects[@object] = true;
                        }
                    }
                }
            }

            // Home objects are exempt from the ONLY_OBJECT restriction but not from IGNORE_OBJECT.
            if (!IsHomeObject(@object))
            {
                ISet<StoryStationObject> canWorkObjects = null;
                for (var i = 0; i < traits.Count; i++)
                {
                    var personaTrait = traits[i];
                    for (var j = 0; j < personaTrait.Effects.Count; j++)
                    {
                        var traitEffect = personaTrait.Effects[j];
                        if (traitEffect.EffectKind == PersonaTraitEffectKind.ONLY_OBJECT
                            && traitEffect.EffectForStationObjects.Length != 0)
                        {
                            canWorkObjects ??= new HashSet<StoryStationObject>();
                            foreach (var effectorStationObject in traitEffect.EffectForStationObjects)
                            {
                                canWorkObjects.Add(effectorStationObject);
                            }
                        }
                    }
                }

                // With no non-empty ONLY_OBJECT list, there is no restriction and the object falls
                // through to not ignored.
                if (canWorkObjects != null && canWorkObjects.Count > 0)
                {
                    return cacheIgnoredObjects[@object] = !canWorkObjects.Contains(@object);
                }
            }
            
            return cacheIgnoredObjects[@object] = false;
        }

        public bool IsHomeObject(StoryStationObject @object)
        {
            return HomeObjects.Contains(@object);
        }
        
        /// <summary>
        /// Adds only VALUE effects of the kind. Without an object context, the pattern and object
        /// filters are skipped; with one, an empty or null list matches everything.
        /// </summary>
        private void ApplyEffectValues(GameResources forResources, PersonaTraitEffectKind traitEffectKind, GameSpaceStation.StationObjectInfo objectContext = null)
        {
            foreach (var effect in TraitEffects)
            {
                if (effect.EffectKind == traitEffectKind && effect.EffectKindChange == PersonaTraitEffectKindChange.VALUE)
                {
                    if (objectContext == null || ((effect.EffectForStationBlockPatterns == null || effect.EffectForStationBlockPatterns.Length == 0 ||
                            effect.EffectForStationBlockPatterns.Contains(objectContext.Block.Pattern)) && (
                            effect.EffectForStationObjects == null || effect.EffectForStationObjects.Length == 0 ||
                            effect.EffectForStationObjects.Contains(objectContext.Type))))
                    {
                        forResources.GetOrCreate(effect.EffectResource).Inc(effect.EffectValue, forResources);
                    }
                }
            }
        }

        /// <summary>
        /// Collects into a fresh resource set with onlyExists off, so every matching resource is
        /// created.
        /// </summary>
        public GameResources GetEffects(PersonaTraitEffectKind traitEffectKind, GameSpaceStation.StationObjectInfo objectContext = null, Func<PersonaTraitEffect, bool> apply = null)
        {
            var forResources = new GameResources();
            ApplyEffects(forResources, traitEffectKind, objectContext, false, apply);
            return forResources;
        }
        
        /// <summary>
        /// Value effects are applied to forResources as they are met. Factor effects that name a
        /// resource are summed per resource and passed to ApplyEffectFactors once, after all
        /// values, so two traits giving 0.1 and 0.2 apply 0.3 together. With onlyExists, resources
        /// missing from forResources are neither created nor factored. The optional predicate
        /// filters effects before the block and object checks.
        /// </summary>
        public void ApplyEffects(GameResources forResources, PersonaTraitEffectKind traitEffectKind, GameSpaceStation.StationObjectInfo objectContext = null, bool onlyExists = false, Func<PersonaTraitEffect, bool> apply = null, GameResourceChangeLogRequest changeLogRequest = default(GameResourceChangeLogRequest))
        {
            IDictionary<StoryResource, float> factors = null;
            foreach (var personaTrait in Traits)
            {
                foreach (var effect in personaTrait.Effects)
                {
                    if (effect.EffectKind == traitEffectKind)
                    {
                        if (apply == null || apply(effect))
                        {
                            if (objectContext == null || ((effect.EffectForStationBlockPatterns == null ||
                                                           effect.EffectForStationBlockPatterns.Length == 0 ||
                                                           effect.EffectForStationBlockPatterns.Contains(objectContext.Block
                                                               .Pattern)) && (effect.EffectForStationObjects == null ||
                                                                              effect.EffectForStationObjects.Length == 0 ||
                                                                              effect.EffectForStationObjects.Contains(
                                                                                  objectContext.Type))))
                            {
                                if (effect.EffectKindChange == PersonaTraitEffectKindChange.VALUE)
                                {
                                    if (onlyExists)
                                    {
                                        if (forResources.TryGet(effect.EffectResource, out var res))
                                        {
                                            res.Inc(effect.EffectValue, forResources, changeLogRequest);
                                        }
                                    }
                                    else
                                    {
                                        forResources.GetOrCreate(effect.EffectResource)
                                            .Inc(effect.EffectValue, forResources, changeLogRequest);
                                    }
                                }
                                else if (effect.EffectKindChange == PersonaTraitEffectKindChange.FACTOR &&
                                         effect.EffectResource != null)
                                {
                                    if (!onlyExists || forResources.Has(effect.EffectResource))
                                    {
                                        // The dictionary is created only when a factor is found,
                                        // so no factor step runs when there are no factors.
                                        factors ??= new Dictionary<StoryResource, float>();
                                        // Ensures an entry exists before the indexer adds to it.
                                        factors.GetOrCreate(effect.EffectResource);
                                        factors[effect.EffectResource] += effect.EffectFactor;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (factors != null)
            {
                forResources.ApplyEffectFactors(factors, changeLogRequest);
            }
        }
        
        /// <summary>
        /// Same as ApplyEffectValues into a fresh set; factors are left out entirely.
        /// </summary>
        public GameResources FindEffectValues(PersonaTraitEffectKind traitEffectKind, GameSpaceStation.StationObjectInfo objectContext = null)
        {
            var forResources = new GameResources();
            ApplyEffectValues(forResources, traitEffectKind, objectContext);
            return forResources;
        }
        
        /// <summary>
        /// Returns summed FACTOR amounts per resource for the kind, using the same block and object
        /// filters. Effects without a resource are skipped, so an empty dictionary means no factor
        /// applies.
        /// </summary>
        public IDictionary<StoryResource, float> FindEffectFactors(PersonaTraitEffectKind traitEffectKind, GameSpaceStation.StationObjectInfo objectContext = null)
        {
            var effectFactors = new Dictionary<StoryResource, float>();
            foreach (var personaTrait in traits)
            {
                foreach (var effect in personaTrait.Effects)
                {
                    if (effect.EffectKind == traitEffectKind && effect.EffectKindChange == PersonaTraitEffectKindChange.FACTOR)
                    {
                        if (objectContext == null || ((effect.EffectForStationBlockPatterns == null || effect.EffectForStationBlockPatterns.Length == 0 || effect.EffectForStationBlockPatterns.Contains(objectContext.Block.Pattern)) && (effect.EffectForStationObjects == null || effect.EffectForStationObjects.Length == 0 ||
                                                        effect.EffectForStationObjects.Contains(objectContext.Type))))
                        {
                            if (effect.EffectResource != null)
                            {
                                effectFactors.GetOrCreate(effect.EffectResource);
                                effectFactors[effect.EffectResource] += effect.EffectFactor;
                            }
                        }
                    }
                }
            }
            return effectFactors;
        }
        
        public bool HasGoal(AbstractStationGoal goal)
        {
            return goals.Contains(goal);
        }

        /// <summary>
        /// Lookup goes through the set; null is never held.
        /// </summary>
        public bool HasTrait(PersonaTrait trait)
        {
            return trait != null && traitsAsSet.Contains(trait);
        }

        public bool HasTrait(string trait)
        {
            var personaTrait = Deps.StoryUniverse.Apply(it => it.GetTrait(trait));
            return HasTrait(personaTrait);
        }

        /// <summary>
        /// The parameter named traits hides the field here, so the loop walks the argument; each
        /// entry is checked against the held set.
        /// </summary>
        public bool HasOneOfTrait(IEnumerable<PersonaTrait> traits)
        {
            foreach (var personaTrait in traits)
            {
                if (HasTrait(personaTrait))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes goals, traits and countdowns as new lists. Disabled goals, tags and the caches
        /// are not part of the data.
        /// </summary>
        public GamePersonaNatureData ToData() => new GamePersonaNatureData
        {
            Goals = goals.ToList(),
            Traits = traits.ToList(),
            ExpiringForTraits = expiringForTraits.Select(it => new GamePersonaNatureExpiringForTraitData { Trait = it.Key, Expiring = it.Value }).ToList()
        };

        /// <summary>
        /// The last trait in list order with CustomWaitTime decides; the truth test on the trait
        /// stands for a trait being found. When x is at least y, x is returned as is, and otherwise
        /// a random value in that range. Without such a trait, the range 5 to 10 is used.
        /// </summary>
        public int DetermineWaitTime()
        {
            var waitTimeTrait = Traits.LastOrDefault(personaTrait => personaTrait.CustomWaitTime);
            if (waitTimeTrait)
            {
                if (waitTimeTrait.WaitTime.x >= waitTimeTrait.WaitTime.y)
                {
                    return waitTimeTrait.WaitTime.x;
                }
                return GameRandom.Default.Range(waitTimeTrait.WaitTime.x, waitTimeTrait.WaitTime.y);
            }
            return GameRandom.Default.Range(5, 10);
        }

        /// <summary>
        /// Reused snapshot buffer for ApplyBlockLevelEffects.
        /// </summary>
        private readonly List<PersonaTrait> copyTraits = new List<PersonaTrait>();
        
        /// <summary>
        /// Root, gateway and lift blocks apply no level effects.
        /// </summary>
        public void ApplyBlockLevelEffects(GamePersonaVisit visit)
        {
            var block = visit.StationBlock;
            if (block == null)
            {
                return;
            }
            switch (block.Type.Kind)
            {
                case StoryStationBlockKind.ROOT:
                case StoryStationBlockKind.GATEWAY:
                case StoryStationBlockKind.LIFT:
                    return;
            }
            
            // The loop below may add or remove traits, and changing the list being enumerated
            // would throw, so it walks this copy instead.
            copyTraits.Clear();
            copyTraits.AddRange(traits);
            
            foreach (var trait in copyTraits)
            {
                foreach (var effect in trait.BlockLevelEffects)
                {
                    // Each effect first rolls its own Chance. It then applies only when the
                    // block's level for the effect's resource exists and its Index equals the
                    // effect's Level.
                    if (GameRandom.Default.IsTrue(effect.Chance))
                    {
                        var level = block.GetLevel(effect.LevelResource);
                        if (level != null && effect.Level == level.Index)
                        {
                            if (effect.Effects.IsNotEmpty())
                            {
                                // The change-log key names the level resource in lowercase and the
                                // level index, and is tied to the block's Uid.
                                visit.PutResources(effect.Effects, $"effect.by.block.level.of.{effect.LevelResource.Name.ToLower()}.on.{level.Index}", block.Uid);
                            }

                            if (effect.Traits.Length != 0)
                            {
                                foreach (var traitSpec in effect.Traits)
                                {
                                    // Each trait change rolls its own chance as well. ADD passes
                                    // LifeTime as the countdown, so a positive lifetime makes the
                                    // trait timed and exempt from the two-trait cap. The visitor
                                    // shows a thought with the trait's icon and title, marked + or
                                    // -.
                                    if (traitSpec.Trait != null && GameRandom.Default.IsTrue(traitSpec.Chance))
                                    {
                                        switch (traitSpec.Operation)
                                        {
                                            case StoryStationObjectSessionTraitOperation.ADD:
                                                AddTrait(traitSpec.Trait, visit, traitSpec.LifeTime);
                                                visit.Think(new GamePersonaVisitThink(traitSpec.Trait.Icon, traitSpec.Trait.Title + " +", 15));
                                                break;
                                            case StoryStationObjectSessionTraitOperation.REMOVE:
                                                RemoveTrait(traitSpec.Trait, visit);
                                                visit.Think(new GamePersonaVisitThink(traitSpec.Trait.Icon, traitSpec.Trait.Title + " -", 15));
                                                break;
                                            default:
                                                // Any operation other than ADD or REMOVE throws.
                                                throw new ArgumentOutOfRangeException();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts each timed trait down by one per call. An entry already at zero or below is
        /// removed on that call, so a count of 3 is removed on the fourth tick. The loop walks an
        /// array copy because the dictionary is written during it.
        /// </summary>
        public void Tick()
        {
            if (expiringForTraits.Count > 0)
            {
                List<PersonaTrait> remove = null;
                foreach (var expiringForTrait in expiringForTraits.ToArray())
                {
                    if (expiringForTrait.Value <= 0)
                    {
                        (remove ??= new List<PersonaTrait>()).Add(expiringForTrait.Key);
                    }
                    else
                    {
                        expiringForTraits[expiringForTrait.Key]--;
                    }
                }

                // Removal waits until after the loop because RemoveTrait also deletes the
                // countdown entry.
                if (remove == null) return;
                foreach (var expiringForTraitTrait in remove)
                {
                    // No visit context is passed, so only goals are rolled back here; visit tags
                    // and documents from the expired trait remain.
                    RemoveTrait(expiringForTraitTrait);
                }
            }
        }
    }
}
