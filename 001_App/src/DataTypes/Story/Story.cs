/*
 * Defines the ScriptableObject assets and serializable records a story is built from: goal
 * settings, days with patterns of events and visits, the story with its clock, resources,
 * characters and incident makers, characters with appearance overrides, and documents with their
 * fields. Most members only expose inspector-set fields, and several pass text through T() when
 * read. Story keeps a password lock whose unlocked state lives in OptionPrefs under a key built
 * from the asset name, so IsLocked, TryUnlock and Unlock all depend on that one key. Documents
 * decide whether a field is always valid from their own list plus a per-race override found
 * through AlienRace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Tech;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Incident.Maker;
using App.Game.Incident.TryingInspection;
using Common;
using Common.Audio;
using Common.DI;
using Common.Types;
using Common.Unity;
using DataTypes;
using DataTypes.Story;
using Game;
using UnityEngine;

namespace App.DataTypes.Story
{
    /// <summary>
    /// Goal asset holding display titles, start and end sounds, talk flags, and session timing and
    /// resource ranges.
    /// </summary>
    [CreateAssetMenu(fileName = "GOAL", menuName = "Persona/GoalSettings", order = 10)]
    public class PersonaGoalSettings : ScriptableObject
    {
        [SerializeField] private string title;
        /// <summary>
        /// Falls back to Title when activatedTitle is null, empty or only whitespace.
        /// </summary>
        public string ActivatedTitle => !string.IsNullOrWhiteSpace(activatedTitle) ? activatedTitle : Title;
        [SerializeField] private string activatedTitle;

        public string Title
        {
            get
            {
                // Only null or empty counts as unset here, so a whitespace-only title is returned
                // as is, unlike the check in ActivatedTitle.
                if (!string.IsNullOrEmpty(title)) return title;
                // Builds the title from a non-empty asset name: the first letter is uppercased and
                // the rest is lowercased with underscores turned into spaces, so "GO_HOME" gives
                // "G" + "o home" = "Go home".
                var firstChar = name.ToUpper()[0].ToString();
                var other = name;
                return firstChar + other.Substring(1, other.Length - 1).Replace("_", " ").ToLower();
            }
        } 

        public SFX StartSound => startSound;

        public bool StartSoundLoop => startSoundLoop;

        [SerializeField] private SFX startSound;
        /// <summary>
        /// Defaults to true, so the start sound loops unless the asset turns it off.
        /// </summary>
        [SerializeField] private bool startSoundLoop = true;

        public bool StartTalk => startTalk;

        [SerializeField] private bool startTalk;

        [Space] [SerializeField] private SFX endSound;
        public SFX EndSound => endSound;

        public bool EndTalk => endTalk;

        [SerializeField] private bool endTalk;

        // Session


        [SerializeField] private int[] sessionTime = {10, 15, 20};

        /// <summary>
        /// Returns the serialized array itself, which defaults to the three values 10, 15 and 20.
        /// </summary>
        public int[] SessionTime => sessionTime;

        /// <summary>
        /// The ranges start as new instances so a freshly created asset has non-null cost and
        /// effect values.
        /// </summary>
        [SerializeField] private GameResourceRanges sessionCost = new GameResourceRanges();

        public GameResourceRanges SessionCost => sessionCost;

        [SerializeField] private GameResourceRanges sessionVisitResourceEffect = new GameResourceRanges();

        public GameResourceRanges SessionVisitResourceEffect => sessionVisitResourceEffect;
    }
    
    /// <summary>
    /// Pairs a day number with the day pattern used on that day.
    /// </summary>
    [Serializable]
    public class StoryDay
    {
        [SerializeField] private int number;
        [SerializeField] private StoryDayPattern pattern;
        public int Number => number;
        public StoryDayPattern Pattern => pattern;
    }
    
    /// <summary>
    /// A kick-out choice shown with a title and a resource cost.
    /// </summary>
    [Serializable]
    public class StoryKickOutVisitOption
    {
        [SerializeField] private string title;
        /// <summary>
        /// Only the key is stored; it is passed through T() on every read.
        /// </summary>
        public string Title => title.T();
        [SerializeField] private GameResources cost;
        public GameResources Cost => cost;
    }

    /// <summary>
    /// Root asset of a story: menu flags, password, text, clock settings, resource and character
    /// references, incident makers and factories, kick-out options and the initial state.
    /// </summary>
    [CreateAssetMenu(fileName = "Story", menuName = "Story/Story", order = 0)]
    public class Story : ScriptableObject
    {
        public bool DisabledInDemo;
        public bool MainStory;
        public bool Tutorial;
        
        public bool Disabled
        {
            get => disabled;
            set => disabled = value;
        }

        [SerializeField] private bool disabled;

        public SFX StartupMusic => startupMusic;

        /// <summary>
        /// A non-blank password makes the story locked until Unlock records it in OptionPrefs.
        /// </summary>
        [SerializeField] private string password;

        [SerializeField] private string title;

        [TextArea]
        [SerializeField] private string description;

        [SerializeField] private SFX startupMusic;

        [SerializeField] private int sortingOrder;

        public string Title => title.T();
        public string Description => description.T();
        public int SortingOrder => sortingOrder;

        // General

        [Space] [SerializeField] private string[] incidentStories;

        [SerializeField] private TechSpec rootTech;

        /// <summary>
        /// The clock defaults to 30 real seconds per game hour, a workday from hour 6 to hour 23,
        /// and flow visits at hour 12.
        /// </summary>
        [SerializeField] private float realSecondsInHour = 30f;
        [SerializeField] private int workDayStartHour = 6;
        [SerializeField] private int workDayFinishHour = 23;
        [SerializeField] private int[] workDayFlowVisitHours = new[] {12};

        [SerializeField] private StoryResource moneyResource;
        [SerializeField] private StoryResource objectStrengthResource;
        [SerializeField] private StoryResource garbageResource;
        [SerializeField] private StoryResource patienceResource;
        [SerializeField] private StoryResource moodResource;
        [SerializeField] private StoryResource healthResource;

        [SerializeField] private StoryCharacter protagonistCharacter;
        [SerializeField] private StoryCharacter assistantCharacter;

        [SerializeField] private AbstractIncidentMaker[] incidentMakers;
        [SerializeField] private AbstractTryingInspectionIncidentMaker[] tryingInspectionIncidentMakers;
        [SerializeField] private AbstractIncidentFactory[] incidentFactories;

        [SerializeField] private StoryKickOutVisitOption[] kickOutVisitOptions;

        [SerializeField] private StoryInitial initial;

        public StoryInitial Initial => initial;

        public float RealSecondsInHour => realSecondsInHour;
        public int WorkDayStartHour => workDayStartHour;
        public int WorkDayFinishHour => workDayFinishHour;
        public int[] WorkDayFlowVisitHours => workDayFlowVisitHours;

        public StoryResource ObjectStrengthResource => objectStrengthResource;
        public StoryResource MoneyResource => moneyResource;
        public StoryResource GarbageResource => garbageResource;
        public StoryResource PatienceResource => patienceResource;
        public StoryResource MoodResource => moodResource;
        public StoryResource HealthResource => healthResource;
        public StoryCharacter ProtagonistCharacter => protagonistCharacter;
        public StoryCharacter AssistantCharacter => assistantCharacter;

        public TechSpec RootTech => rootTech;

        public StoryKickOutVisitOption[] KickOutVisitOptions => kickOutVisitOptions;

        public AbstractIncidentMaker[] IncidentMakers => incidentMakers;

        /// <summary>
        /// Locked only when a non-blank password is set and the "story-unlocked@" + asset name flag
        /// is not true in OptionPrefs. Renaming the asset changes the key, so its stored unlock
        /// state no longer applies.
        /// </summary>
        public bool IsLocked()
        {
            return !string.IsNullOrWhiteSpace(Password) &&
                   !OptionPrefs.GetBool("story-unlocked@" + name, false);
        }

        /// <summary>
        /// Returns true at once when the story is not locked, including when it has no password.
        /// Otherwise it compares ordinally and ignores case, so "alpha" matches "ALPHA", and on a
        /// match it stores the unlock. A wrong or null input returns false and changes nothing.
        /// </summary>
        public bool TryUnlock(string inputPassword)
        {
            if (!IsLocked()) return true;
            if (string.Equals(inputPassword, Password, StringComparison.OrdinalIgnoreCase))
            {
                Unlock();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes and saves the same key that IsLocked reads. It does nothing for a blank password,
        /// because such a story is never locked.
        /// </summary>
        public void Unlock()
        {
            if (!string.IsNullOrWhiteSpace(Password))
            {
                OptionPrefs.SetBool("story-unlocked@" + name, true);
                OptionPrefs.Save();
            }
        }

        public string Password => password;

        public string[] IncidentStories => incidentStories;

        public AbstractIncidentFactory[] IncidentFactories => incidentFactories;

        public AbstractTryingInspectionIncidentMaker[] TryingInspectionIncidentMakers =>
            tryingInspectionIncidentMakers;
    }

    /// <summary>
    /// Character asset: traits, name overrides, sender and radio names, a race with per-part
    /// appearance overrides, a visit script, a mini controller class name, goals and a visit length
    /// in days.
    /// </summary>
    [CreateAssetMenu(fileName = "Character", menuName = "Story/Character", order = 7)]
    public class StoryCharacter : ScriptableObject
    {
        [SerializeField] private string title;

        public PersonaTrait[] Traits => traits;

        public bool WithoutDefaultTraits => withoutDefaultTraits;

        [SerializeField] private PersonaTrait[] traits;
        [SerializeField] private bool withoutDefaultTraits;

        [SerializeField] private string customFirstName;
        [SerializeField] private string customLastName;

        [SerializeField] private string radioIncomeName;

        /// <summary>
        /// Uses the asset name when title is empty, then passes the result through T().
        /// </summary>
        public string Title => (string.IsNullOrEmpty(title) ? name : title) .T();

        public string CustomFirstName => customFirstName;

        public string CustomLastName => customLastName;

        [SerializeField] private string emailFrom;

        /// <summary>
        /// Falls back to the raw title field, not to Title, so it does not use the asset name when
        /// title is empty.
        /// </summary>
        public string RadioIncomeName => (string.IsNullOrEmpty(radioIncomeName) ? title : radioIncomeName).T();

        [SerializeField] private AlienRace race;

        [SerializeField] private AlienRaceFaces raceCustomFaces;

        [SerializeField] private AlienRaceBodyParts raceCustomHairs;

        [SerializeField] private AlienRaceBodyParts raceCustomHairFacials;

        [SerializeField] private AlienRaceBodyParts raceCustomBrows;

        [SerializeField] private AlienRaceEyes raceCustomEyes;

        [SerializeField] private List<AlienRaceEyes> raceCustomEyesExtra;

        [SerializeField] private AlienRaceBodyParts raceCustomNoses;

        [SerializeField] private AlienRaceBodyParts raceCustomMouths;

        [SerializeField] private AlienRaceBody raceCustomBody;

        [SerializeField] private string visitScript;

        public AlienRace Race => race;
        public AlienRaceFaces RaceCustomFaces => raceCustomFaces;
        public AlienRaceBodyParts RaceCustomHairs => raceCustomHairs;
        public AlienRaceBodyParts RaceCustomHairFacials => raceCustomHairFacials;
        public AlienRaceBodyParts RaceCustomBrows => raceCustomBrows;
        public AlienRaceEyes RaceCustomEyes => raceCustomEyes;
        public List<AlienRaceEyes> RaceCustomEyesExtra => raceCustomEyesExtra;
        public AlienRaceBodyParts RaceCustomNoses => raceCustomNoses;

        public AlienRaceBodyParts RaceCustomMouths => raceCustomMouths;

        public AlienRaceBody RaceCustomBody => raceCustomBody;

        public string VisitScript => visitScript;
        
        [SerializeField] private string miniControllerClass;

        public string MiniControllerClass => miniControllerClass;
        [SerializeField] private string[] goals;

        public string[] Goals => goals;
        /// <summary>
        /// A character visits for one day unless the asset sets more.
        /// </summary>
        [SerializeField] private int visitDays = 1;

        public int VisitDays => visitDays;

        public string EmailFrom => emailFrom;

        /// <summary>
        /// When title is blank in the editor, fills it with a key built from the asset name:
        /// lowercased, spaces become dots, and parentheses are removed, so "Old Man (2)" becomes
        /// "character.old.man.2".
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                title = "character." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "");
            }
        }

        /// <summary>
        /// Asks the StoryUniverse dependency for the character by name and passes null as the
        /// fallback value to Apply.
        /// </summary>
        public static StoryCharacter ByName(string name)
        {
            return Deps.StoryUniverse.Apply(
                (StoryUniverse instance) => instance.GetCharacter(name),
                null
            );
        }
    }

    /// <summary>
    /// One scheduled visit in a day pattern: a delay that defaults to 2, an optional minimum delay
    /// and random-delay flag, and the visit pattern.
    /// </summary>
    [Serializable]
    public class StoryDayPatternVisit
    {
        public int Delay => delay;

        [SerializeField] private int delay = 2;
        [SerializeField] private int delayMin;
        [SerializeField] private bool randomDelay;

        public StoryDayPatternVisit()
        {
        }

        /// <summary>
        /// Sets only the delay and the pattern, so delayMin stays 0 and randomDelay stays false.
        /// </summary>
        public StoryDayPatternVisit(int delay, StoryVisitPattern pattern)
        {
            this.delay = delay;
            this.pattern = pattern;
        }

        public int DelayMin => delayMin;

        public bool RandomDelay => randomDelay;

        public StoryVisitPattern Pattern => pattern;

        [SerializeField] private StoryVisitPattern pattern;
    }

    /// <summary>
    /// Pattern for one day: events, universe mode (FREE by default), a default quest, visits, a
    /// tutorial id and a script.
    /// </summary>
    [CreateAssetMenu(fileName = "Day Pattern", menuName = "Story/Day Pattern", order = 6)]
    public class StoryDayPattern : ScriptableObject
    {
        [SerializeField] private StoryEvent[] events;
        [SerializeField] private GameUniverseMode universeMode = GameUniverseMode.FREE;

        public string Tutorial => tutorial;

        [SerializeField] private StoryQuest defaultQuest;
        [SerializeField] private StoryDayPatternVisit[] visits;
        [SerializeField] private string tutorial;
        [SerializeField] private string script;

        public string Script => script;
        public StoryDayPatternVisit[] Visits => visits;

        public StoryEvent[] Events => events;

        public GameUniverseMode UniverseMode => universeMode;

        public StoryQuest DefaultQuest => defaultQuest;
    }

    /// <summary>
    /// Document template: fields to fill, fields that always count as valid, UI prefabs, window
    /// title, base reward, visit effects and description.
    /// </summary>
    [CreateAssetMenu(fileName = "Document", menuName = "Story/Document", order = 6)]
    public class StoryDocument : ScriptableObject
    {
        [TextArea]
        [SerializeField]
        public string Comment;

        [SerializeField] private string title;

        [SerializeField] private StoryDocumentField[] fields;

        [SerializeField] private StoryDocumentField[] alwaysValidFields;

        [SerializeField] private GameObject implementation;

        [SerializeField] private GameObject implementationPreview;

        [SerializeField] private string windowTitle;

        [SerializeField] private GameResources baseReward;

        [SerializeField] private GameResources acceptVisitEffects;

        [Space] [SerializeField] private string description;

        public string Title => (string.IsNullOrWhiteSpace(title) ? name : title).T();

        public string Description => description.T();

        public StoryDocumentField[] Fields => fields;

        public StoryDocumentField[] AlwaysValidFields => alwaysValidFields;

        public string WindowTitle => windowTitle.T();

        public GameResources BaseReward => baseReward;

        public GameResources AcceptVisitEffects => acceptVisitEffects;

        public GameObject Implementation => implementation;

        public GameObject ImplementationPreview => implementationPreview;

        /// <summary>
        /// Checks only this document's own always-valid list, by reference.
        /// </summary>
        private bool IsAlwaysValid(StoryDocumentField field)
        {
            return alwaysValidFields.Any(documentField => documentField == field);
        }

        /// <summary>
        /// A field is always valid if this document lists it, or if the race has a custom entry for
        /// this document whose always-valid list contains it. A custom entry with a null list
        /// counts as having none.
        /// </summary>
        public bool IsAlwaysValid(StoryDocumentField field, AlienRace alienRace)
        {
            if (IsAlwaysValid(field)) return true;
            return alienRace.TryFindDocumentCustom(this, out var documentCustom) &&
                   documentCustom.AlwaysValidFields != null && documentCustom.AlwaysValidFields.Any(documentField =>
                       documentField == field);
        }

        /// <summary>
        /// Membership is checked by reference, not by name.
        /// </summary>
        public bool HasField(StoryDocumentField field)
        {
            return fields.Any(it => it == field);
        }

        /// <summary>
        /// Matches on the field asset's name and returns the first match, or null when none
        /// matches.
        /// </summary>
        public StoryDocumentField GetField(string field)
        {
            return fields.FirstOrDefault(documentField => documentField.name == field);
        } 
    }

    /// <summary>
    /// Field definition: title, hint, the faker method that makes its value, a maximum that
    /// defaults to 10, uniqueness and visibility flags, an award, comparison partners and the
    /// questions to ask when a value is fake or close to the original.
    /// </summary>
    [CreateAssetMenu(fileName = "DocumentField", menuName = "Story/DocumentField", order = 7)]
    public class StoryDocumentField : ScriptableObject
    {
        [SerializeField] private string title;

        [SerializeField] private string hint;

        [SerializeField] private bool scannerDependent;

        [SerializeField] private GameFakerMethod method;

        [SerializeField] private int max = 10;

        [Space] [SerializeField] private bool uniquePerDocument;

        [SerializeField] private bool hiddenValue;
        [SerializeField] private bool refreshEveryActualize;

        public GameFakerMethod Method => method;

        public int Max => max;

        public bool UniquePerDocument => uniquePerDocument;

        public bool HiddenValue => hiddenValue;

        [Space] [SerializeField] private GameResources award;

        [Space] [SerializeField] private StoryDocumentField[] compareWith;

        [SerializeField] private bool compareWithDocuments;

        public bool CompareWithDocuments => compareWithDocuments;

        public GameResources Award => award;

        [SerializeField] private AlienRaceLanguagePhrases questionWhenFake;
        [SerializeField] private AlienRaceLanguagePhrases questionWhenSimilarOriginal;

        public AlienRaceLanguagePhrases QuestionWhenSimilarOriginal => questionWhenSimilarOriginal;

        public AlienRaceLanguagePhrases QuestionWhenFake => questionWhenFake;

        public string Title => (string.IsNullOrWhiteSpace(title) ? name : title).T();

        public string Hint => hint.ExprOrT();

        public bool RefreshEveryActualize => refreshEveryActualize;

        public bool ScannerDependent => scannerDependent;

        /// <summary>
        /// A field always compares with itself; any other field matches only if this field's
        /// compareWith list contains it. The check is one-way, so A listing B does not make B match
        /// A.
        /// </summary>
        public bool IsCompareWith(StoryDocumentField field)
        {
            if (field == this) return true;
            foreach (var compareWithOne in compareWith)
            {
                if (compareWithOne == field) return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A plain list of documents. Unlike the other assets here it has no CreateAssetMenu entry.
    /// </summary>
    public class StoryDocumentSet : ScriptableObject
    {
        [SerializeField] private List<StoryDocument> documents;

        public List<StoryDocument> Documents
        {
            get => documents;
            set => documents = value;
        }
    }
}
