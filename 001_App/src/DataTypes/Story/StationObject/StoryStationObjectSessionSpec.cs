/*
 * Serializable parameters of a session at a story station object, the trait changes sessions apply
 * to customers, and two enums. StoryStationObjectSessionSpec exposes each serialized field through
 * a read-write property. Its Create merges several specs into a fresh one by summing resource
 * effects, object resource effects, cost resources and session times, and by concatenating trait
 * lists. StoryStationObjectSessionTraitSpec describes adding or removing one persona trait with a
 * chance and a lifetime, and renders that as localized rich text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Trait;
using App.Game.Context;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Working params for the story station object
    /// </summary>
    [Serializable]
    public class StoryStationObjectSessionSpec {
        /// <summary>
        /// Enabled by default, unlike the other flags here, which start false.
        /// </summary>
        [SerializeField] bool enabled = true;
        [SerializeField] bool requireResources;
        [SerializeField] bool modificator;
        /// <summary>
        /// Objects and block categories stored alongside the modificator flag; this class only
        /// exposes them and never reads them itself.
        /// </summary>
        [SerializeField] StoryStationObject[] modificatorOnlyObjects;
        [SerializeField] StoryStationBlockCategory[] modificatorOnlyCategories;
        [SerializeField] bool ignoreModificators;
        [SerializeField] bool ignoreCostModificators;
        [SerializeField] int sessionTime;
        /// <summary>
        /// The resource sets and arrays start empty instead of null. Create relies on this for its
        /// own result, calling Inc and Concat on its fields directly.
        /// </summary>
        [SerializeField] GameResources costResources = new GameResources();
        [SerializeField] GameResources resourceEffects = new GameResources();
        [SerializeField] StoryResource[] resourceEffectRequires = Array.Empty<StoryResource>();
        [SerializeField] GameResources resourceEffectMinRequires = new GameResources();
        [Space, SerializeField] bool resetNeedEffect;
        [SerializeField] GameResources temporaryObjectResourceEffects = new GameResources();
        [SerializeField] GameResources objectResourceEffects = new GameResources();
        [SerializeField] bool waitingEffect;
        [SerializeField] string startPhrase;
        [SerializeField] string tickPhrase;
        [SerializeField] StoryStationObjectSessionTraitSpec[] traits = Array.Empty<StoryStationObjectSessionTraitSpec>();
        [SerializeField] string goal;
        
        public bool Enabled {
            get { return enabled; }
            set { enabled = value; }
        }
        public int SessionTime {
            get { return sessionTime; }
            set { sessionTime = value; }
        }
        public bool Modificator {
            get { return modificator; }
            set { modificator = value; }
        }
        public StoryStationObject[] ModificatorOnlyObjects {
            get { return modificatorOnlyObjects; }
            set { modificatorOnlyObjects = value; }
        }
        public StoryStationBlockCategory[] ModificatorOnlyCategories {
            get { return modificatorOnlyCategories; }
            set { modificatorOnlyCategories = value; }
        }
        public bool IgnoreModificators {
            get { return ignoreModificators; }
            set { ignoreModificators = value; }
        }
        public bool IgnoreCostModificators {
            get { return ignoreCostModificators; }
            set { ignoreCostModificators = value; }
        }
        public GameResources CostResources {
            get { return costResources; }
            set { costResources = value; }
        }
        public GameResources ResourceEffects {
            get { return resourceEffects; }
            set { resourceEffects = value; }
        }
        public StoryResource[] ResourceEffectRequires {
            get { return resourceEffectRequires; }
            set { resourceEffectRequires = value; }
        }
        public GameResources ResourceEffectMinRequires {
            get { return resourceEffectMinRequires; }
            set { resourceEffectMinRequires = value; }
        }
        public GameResources ObjectResourceEffects {
            get { return objectResourceEffects; }
            set { objectResourceEffects = value; }
        }

        public bool ResetNeedEffect {
            get { return resetNeedEffect; }
            set { resetNeedEffect = value; }
        }
        public bool WaitingEffect {
            get { return waitingEffect; }
            set { waitingEffect = value; }
        }
        public string StartPhrase {
            get { return startPhrase; }
            set { startPhrase = value; }
        }
        public string TickPhrase {
            get { return tickPhrase; }
            set { tickPhrase = value; }
        }
        public StoryStationObjectSessionTraitSpec[] Traits {
            get { return traits; }
            set { traits = value; }
        }
        public string Goal {
            get { return goal; }
            set { goal = value; }
        }
        public GameResources TemporaryObjectResourceEffects {
            get { return temporaryObjectResourceEffects; }
            set { temporaryObjectResourceEffects = value; }
        }
        public bool RequireResources {
            get => requireResources;
            set => requireResources = value;
        }

        /// <summary>
        /// Only resource effects, object resource effects, cost resources, traits and session time
        /// are merged. Every other field keeps its default, so the result is enabled, has all other
        /// flags false and has no phrases or goal. An empty input gives exactly such a default
        /// spec.
        /// </summary>
        public static StoryStationObjectSessionSpec Create(IEnumerable<StoryStationObjectSessionSpec> others) {
            StoryStationObjectSessionSpec result = new StoryStationObjectSessionSpec();

            foreach (StoryStationObjectSessionSpec other in others) {
                result.resourceEffects.Inc(other.resourceEffects);
                result.objectResourceEffects.Inc(other.objectResourceEffects);
                result.costResources.Inc(other.costResources);
                // Each input needs a non-null trait array, since Concat throws on null. Traits
                // keep input order and duplicates stay: [A] followed by [A, B] gives [A, A, B].
                result.traits = result.traits.Concat(other.traits).ToArray();
                // Session times add up: 30 and 15 give 45.
                result.sessionTime += other.sessionTime;
            }

            return result;
        }
    }
    
    /// <summary>
    /// Customer trait specification
    /// Using in the session to change new customer traits (you can increment or remove it)
    /// </summary>
    [Serializable]
    public class StoryStationObjectSessionTraitSpec : IToRichText {
        [SerializeField] PersonaTrait trait;
        [SerializeField] StoryStationObjectSessionTraitOperation operation;
        /// <summary>
        /// A fraction; ToRichText shows it multiplied by 100, so the default 1.0 displays as 100.
        /// </summary>
        [SerializeField] float chance = 1.0f;
        /// <summary>
        /// A lifetime of zero or less makes an added trait be described as permanent.
        /// </summary>
        [SerializeField] int lifeTime;
        
        public PersonaTrait Trait {
            get { return trait; }
            set { trait = value; }
        }
        public StoryStationObjectSessionTraitOperation Operation {
            get { return operation; }
            set { operation = value; }
        }
        public float Chance {
            get { return chance; }
            set { chance = value; }
        }
        public int LifeTime {
            get { return lifeTime; }
            set { lifeTime = value; }
        }

        /// <summary>
        /// Picks a localized template by operation. ADD uses the permanent template when LifeTime
        /// is 0 or less and otherwise passes LifeTime as a third argument. REMOVE passes only the
        /// bolded trait link and the chance.
        /// </summary>
        public string ToRichText() {
            switch (Operation) {
                case StoryStationObjectSessionTraitOperation.ADD:
                    if (LifeTime <= 0) {
                        return
                            L18N.T("adds.visitors.trait.what.forever.label",
                                RichTexts.Bolded(RichTexts.Link(Trait)), Chance * 100);
                    }

                    return
                        L18N.T("adds.visitors.trait.what.label",
                            RichTexts.Bolded(RichTexts.Link(Trait)), Chance * 100, LifeTime);
                case StoryStationObjectSessionTraitOperation.REMOVE:
                    return
                        L18N.T("removes.visitors.trait.what.label",
                            RichTexts.Bolded(RichTexts.Link(Trait)), Chance * 100);
            }

            // NONE, and any value outside the switch cases, yields an empty string.
            return "";
        }
    }
    
    /// <summary>
    /// Resource value kind for the working context
    /// </summary>
    public enum StoryStationObjectSessionResourceKind { NONE, OBJECT_SIZE, SUCCESSOR_UNIT }
    
    /// <summary>
    /// Operation kind for the session trait specification
    /// ADD - add new trait, REMOVE - remove old trait
    /// </summary>
    public enum StoryStationObjectSessionTraitOperation { NONE, ADD, REMOVE }
}
