/*
 * Content root of a universe: serialized arrays of every story asset kind, plus settings for work,
 * the tech tree and migration. The instance enabled or validated last becomes the static Default.
 * Named lookups go through Get<T>, which tries an external content store first, then a per-type
 * name cache, then a case-insensitive scan of the matching array. Register puts objects straight
 * into that cache, so Get finds them even when they are in no array.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Rating;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Tech;
using App.DataTypes.Trait;
using App.DataTypes.Work;
using App.Game.Visit.Goal;
using Common.Unity.Ext;
using DataTypes.Story;
using UnityEngine;

namespace App.DataTypes.Story {
  [CreateAssetMenu(fileName = "Universe", menuName = "Story/Universe", order = 0)]
  public class StoryUniverse : ScriptableObject {
    public bool Demo = false;

    [SerializeField]
    private WorkGameplaySpec workGameplay;

    [SerializeField]
    private StoryUniverseTechTree techTree;

    [SerializeField]
    private StoryUniverseMigrationFlow migrationFlow;

    [SerializeField]
    private Story[] stories;

    [SerializeField]
    private StoryMovie[] movies;

    [SerializeField]
    private StoryElement[] elements;

    [SerializeField]
    private StorySpaceship[] spaceships;

    [SerializeField]
    private StoryStationBlock[] stationBlocks;

    [SerializeField]
    private StoryStationBlockColor[] stationBlockColors;

    [SerializeField]
    private StoryStationObject[] stationObjects;

    [SerializeField]
    private StoryCharacter[] characters;

    [SerializeField]
    private StoryEvent[] events;

    [SerializeField]
    private StoryPlanet[] planets;

    [SerializeField]
    private PersonaTrait[] traits;

    [SerializeField]
    private TechSpec[] techs;

    [SerializeField]
    private AlienRace[] races;

    [SerializeField]
    private StoryEmailGenerator[] emailGenerators;

    [SerializeField]
    private RatingReviewReason[] ratingReviewReasons;

    [SerializeField]
    private RatingReviewSpawnerSpec[] ratingReviewSpawners;

    [SerializeField]
    private StoryResource[] resources;

    [SerializeField]
    private StoryDocument[] documents;

    [SerializeField]
    private StoryDocumentField[] documentFields;

    [SerializeField]
    private WorkSpec[] works;

    [SerializeField]
    private AbstractStationGoal[] goals;

    [SerializeField]
    private PersonaGoalSettings[] goalSettings;

    [SerializeField]
    private StoryName[] spaceshipNames;

    [SerializeField]
    private string[] spaceshipNameSuffixes;

    // Vitrual DB for easy access in the code
    private readonly IDictionary<Type, IDictionary<string, ScriptableObject>> _dbByType
      = new Dictionary<Type, IDictionary<string, ScriptableObject>>();


    /// <summary>
    /// Set by both OnEnable and OnValidate, so when several universe assets load, the last one to
    /// run wins.
    /// </summary>
    private static StoryUniverse defaultInstance;
    public static StoryUniverse Default => defaultInstance;

    public WorkGameplaySpec WorkGameplay => workGameplay;
    public StoryUniverseTechTree TechTree => techTree;
    public StoryUniverseMigrationFlow MigrationFlow => migrationFlow;
    public StoryResource[] Resources => resources;
    public StorySpaceship[] Spaceships => spaceships;
    public StoryStationBlock[] StationBlocks => stationBlocks;
    public StoryStationObject[] StationObjects => stationObjects;
    public StoryName[] SpaceshipNames => spaceshipNames;
    public StoryEmailGenerator[] EmailGenerators => emailGenerators;
    public RatingReviewSpawnerSpec[] RatingReviewSpawners => ratingReviewSpawners;
    public RatingReviewReason[] RatingReviewReasons => ratingReviewReasons;
    public string[] SpaceshipNameSuffixes => spaceshipNameSuffixes;
    public StoryStationBlockColor[] StationBlockColors => stationBlockColors;
    public AlienRace[] Races => races;
    public PersonaTrait[] Traits => traits;
    public WorkSpec[] Works => works;
    public AbstractStationGoal[] Goals => goals;

    private void OnValidate() {
      defaultInstance = this;
    }

    private void OnEnable() {
      defaultInstance = this;
    }

    /// <summary>
    /// A null name returns null at once; an empty string is still searched.
    /// </summary>
    private T Get<T>(string nm, IEnumerable<T> list) where T : ScriptableObject {
      if (nm is null) return null;

      // external
      if (Deps.ContentStore.Exists) {
        // A hit in the external store wins over the local arrays and registrations, and it is not
        // cached here.
        var test = Deps.ContentStore.Get.Find<T>(nm);
        if (test != null) return test;
      }


      // local
      var type = typeof(T);
      if (_dbByType.TryGetValue(type, out var byType)) {
        // Misses are cached as null, and a destroyed object also compares false here. Both fall
        // through to a fresh scan of the array.
        if (byType.TryGetValue(nm, out var named) && named) {
          return named as T;
        }
      } else {
        byType = _dbByType[type] = new Dictionary<string, ScriptableObject>();
      }

      var res = default(T);
      var i = -1;
      // Array entries match by GetName() without regard to case, and the first match wins.
      foreach (var item in list) {
        i++;
        // Null entries are logged with their index and skipped rather than aborting the lookup.
        if (!item) {
          Debug.LogError($"Null item (index = {i}) in {type.Name}");
          continue;
        }

        if (item.GetName().Equals(nm, StringComparison.OrdinalIgnoreCase)) {
          res = item;
          break;
        }
      }

      // The result, even a null miss, is stored under nm exactly as given. The dictionary compares
      // keys with case, so "Foo" and "foo" are cached separately.
      return (T) (byType[nm] = res);
    }

    /// <summary>
    /// The cache key is the object's runtime type, while Get looks up typeof(T). A subclass
    /// instance registered here is therefore not found by Get for its base type. A name already
    /// looked up through Get, even a miss, is already a key, so registering it afterwards throws.
    /// </summary>
    public void Register<T>(T one) where T : ScriptableObject {
      if (string.IsNullOrEmpty(one.name)) {
        throw new Exception("Cannot register scriptable object without name");
      }

      var type = one.GetType();
      if (_dbByType.TryGetValue(type, out var byType)) {
        if (byType.ContainsKey(one.name)) {
          throw new Exception($"{type.Name} (name={one.name}) is already registered");
        }
      } else {
        byType = _dbByType[type] = new Dictionary<string, ScriptableObject>();
      }

      byType[one.name] = one;
    }

    /// <summary>
    /// Each typed getter pairs Get with its own serialized array.
    /// </summary>
    public Story GetStory(string nm)                      => Get(nm, stories);
    public StoryCharacter GetCharacter(string nm)         => Get(nm, characters);
    public AlienRace GetRace(string nm)                   => Get(nm, races);
    public StoryResource GetResource(string nm)           => Get(nm, resources);
    public PersonaTrait GetTrait(string nm)               => Get(nm, traits);
    public AbstractStationGoal GetGoal(string nm)         => Get(nm, goals);
    public PersonaGoalSettings GetGoalSettings(string nm) => Get(nm, goalSettings);
    public StoryStationBlock GetStationBlock(string nm)   => Get(nm, stationBlocks);
    public StoryStationBlockColor GetStationBlockColor(string nm) => Get(nm, stationBlockColors);
    public StoryStationObject GetStationObject(string nm) => Get(nm, stationObjects);
    public StoryEvent GetEvent(string nm)                 => Get(nm, events);
    public StoryPlanet GetPlanet(string nm)               => Get(nm, planets);
    public TechSpec GetTech(string nm)                    => Get(nm, techs);
    public StoryElement GetElement(string nm)             => Get(nm, elements);
    public StoryDocument GetDocument(string nm)           => Get(nm, documents);
    public StoryDocumentField GetDocumentField(string nm) => Get(nm, documentFields);
    public StoryMovie GetMovie(string nm)                 => Get(nm, movies);
    public WorkSpec GetWork(string nm)                    => Get(nm, works);
    public RatingReviewReason GetReviewReason(string nm)  => Get(nm, ratingReviewReasons);
  }
}
