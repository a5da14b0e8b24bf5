/*
 * A Unity asset defines one kind of placeable station object. It holds localized text keys,
 * interaction and placement options, and the per-concern specs: session, production, storage,
 * build, tax, availability, flow and work. It also holds resources, sounds and per-state sprite
 * animations. Almost every member is a serialized field behind a plain get/set property, except
 * that Title and Description translate on read and Inventoriable also requires
 * GameInventory.Enabled. GetSprites resolves each animation state to frames, falling back between
 * states, and GetBackFrontSprites and GetFrameTime build on that. ToRichText assembles the
 * multi-line inspector text from the specs, resources, tech lookup and behaviours, while link and
 * inventory identity come from the name cached in OnEnable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story.StationObject.Behaviour;
using App.DataTypes.Work;
using App.Game.Inventory;
using App.Game.Station;
using App.Game.Support;
using App.Game.Tech;
using Common;
using Common.Audio;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.UX;
using UnityEngine;
using UnityEngine.Serialization;
using DataTypes.Story;
using Grid = global::Behaviour.Grid;

namespace App.DataTypes.Story.StationObject {
  /// <summary>
  /// Adds an entry to the editor's asset-creation menu, so each asset made there describes one
  /// object kind; order 22 places it within that menu.
  /// </summary>
  [CreateAssetMenu(fileName = "Station Object", menuName = "Story/Station Object", order = 22)]
  public class StoryStationObject : ScriptableObject,
      Support.IInspectable,
      ILinkable,
      IGameInventoriable,
      IToRichText,
      IStationInterestPointOwner {
    /// <summary>
    /// Holds a localization key rather than display text: OnValidate fills it from the asset name
    /// when blank, and Title translates it through L18N.T on every read.
    /// </summary>
    [SerializeField] string title;
    /// <summary>
    /// Localization key like title, defaulted by OnValidate to the title key plus ".desc".
    /// </summary>
    [SerializeField, TextArea] string description;

    [SerializeField] StoryStationBlockCategory category;

    /// <summary>
    /// Starts as an empty array so a new asset exposes no labels instead of null.
    /// </summary>
    [SerializeField] StoryStationLabel[] labels = Array.Empty<StoryStationLabel>();

    [SerializeField] InteractKindVariant interactKind;
    [SerializeField] string interactCustomState;
    [SerializeField] bool interactAsInside;
    [SerializeField] InteractHeadKindVariant interactHeadKind;
    [SerializeField] bool interactStayAtBlock;
    [SerializeField] bool interactLookAtCenter;
    /// <summary>
    /// The single default entry is the enum's zero value, FLOOR, which is also aliased as Base.
    /// </summary>
    [SerializeField] PlaceKindVariant[] placeKinds = new PlaceKindVariant[1];

    /// <summary>
    /// Matched by HasTag without regard to letter case.
    /// </summary>
    [SerializeField] string[] tags;
    [Space]
    [SerializeField] bool inventoriable = true;
    [SerializeField] bool tracked;
    /// <summary>
    /// Returned unchanged by GetInventoryWeight.
    /// </summary>
    [SerializeField] int weight = 1;
    [SerializeField] bool abilitySwitchDisabled;
    [Space]
    [SerializeField] bool elevatorSupported;
    [SerializeField] int priorityMultiplier = 1;
    [SerializeField] StationInterestPoint interestPoint;
    [SerializeField] AbstractStoryStationObjectBehaviour[] behaviours;
    [SerializeField] StoryVisitPattern spawnVisit;
    [SerializeField] int spawnCount = 1;

    [SerializeField] int maxCapacity;

    [SerializeField] StoryStationObjectSessionSpec sessionSpec;
    /// <summary>
    /// Values stored under the serialized key permanentSpec are still read into this field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("permanentSpec")]
    StoryStationObjectProductionSpec productionSpec;
    [SerializeField] StoryStationObjectStorageSpec storageSpec;
    [SerializeField] StoryStationObjectBuildSpec buildSpec;
    [SerializeField] StoryStationObjectTaxSpec taxSpec;
    [SerializeField] StoryStationObjectAvailabilitySpec availabilitySpec;
    [SerializeField] StoryStationObjectFlowSpec flowSpec;
    [SerializeField] StoryStationObjectWorkSpec workSpec;

    [Space]
    [SerializeField] GameResources resources = new();

    [Space]
    [SerializeField] float needRepairServiceFactor = 0.3f;

    [SerializeField] SFX processingSound;
    [SerializeField] bool processingSoundLoop = true;
    [SerializeField] bool processingTalkSound;
    [SerializeField] bool processingTalkSoundLoop;

    [Space]
    [SerializeField] SFX idleSound;
    [SerializeField] bool idleSoundLoop = true;
    [SerializeField] SFX brokenSound;

    [SerializeField] GameObject customPrefabView;
    [SerializeField] int sort;
    [SerializeField] bool horizontalFlippable;
    [SerializeField] bool verticalFlippable;
    [SerializeField] bool hiddenAtView;
    [SerializeField] bool hiddenHudStatus;
    [SerializeField] int visibilityMaxDistance = -1;

    [SerializeField] Sprite icon;
    [SerializeField] Sprite sprite;
    [SerializeField] Sprite spriteMask;
    [SerializeField] Vector2Int spritePreviewOffset;
    [SerializeField] Vector2Int hudTopOffset;
    [SerializeField] List<StoryResource> hudResourcesAlwaysShown;
    /// <summary>
    /// Starts as one cell; CalcViewGrid overwrites it from the sprite's pixel size when a sprite is
    /// set.
    /// </summary>
    [SerializeField] Grid viewGrid = Grid.one;
    /// <summary>
    /// FetchInsidePivot indexes this by slot; slots past its end fall back to a point derived from
    /// the sprite width.
    /// </summary>
    [SerializeField] Vector2Int[] insidePivots = { Vector2Int.zero };

    [SerializeField] StoryStationObjectChild[] children;
    [SerializeField] bool backFrontFrameEnabled;
    [SerializeField] bool frameAlwaysOnFront;

    [SerializeField] bool processingOnProduction;

    /// <summary>
    /// Per-state frame durations returned by GetFrameTime; DEFAULT and any unlisted state use
    /// idleFrameTime.
    /// </summary>
    [SerializeField] float processingFrameTime = 0.25f;
    [SerializeField] float idleFrameTime = 0.4f;
    [SerializeField] float brokenFrameTime = 0.2f;
    [SerializeField] float needRepairFrameTime = 0.2f;
    /// <summary>
    /// Empty or null frame arrays are treated as absent by GetSprites and HasSprites, which then
    /// fall back to another state.
    /// </summary>
    [SerializeField] Sprite[] processingSprites;
    [SerializeField] Sprite[] idleSprites;
    [SerializeField] Sprite[] brokenSprites;
    [SerializeField] Sprite[] needRepairSprites;

    /// <summary>
    /// Each entry's cache is cleared in OnEnable.
    /// </summary>
    [SerializeField] ColorSchemaVariants[] colorSchemaVariants;

    /// <summary>
    /// Copy of the Unity object name taken in OnEnable; Name, GetLinkID and GetInventoryObjectCode
    /// read this copy, so they hold no value before OnEnable has run.
    /// </summary>
    string _name;

    public StoryStationBlockCategory Category {
      get => category;
      set => category = value;
    }

    public StoryStationLabel[] Labels {
      get => labels;
      set => labels = value;
    }

    public InteractKindVariant InteractKind {
      get => interactKind;
      set => interactKind = value;
    }

    public string InteractCustomState {
      get => interactCustomState;
      set => interactCustomState = value;
    }

    public InteractHeadKindVariant InteractHeadKind {
      get => interactHeadKind;
      set => interactHeadKind = value;
    }

    public bool InteractStayAtBlock {
      get => interactStayAtBlock;
      set => interactStayAtBlock = value;
    }

    public bool InteractLookAtCenter {
      get => interactLookAtCenter;
      set => interactLookAtCenter = value;
    }
    public PlaceKindVariant[] PlaceKinds {
      get => placeKinds;
      set => placeKinds = value;
    }

    public StoryStationObjectSessionSpec SessionSpec {
      get => sessionSpec;
      set => sessionSpec = value;
    }

    public StoryStationObjectProductionSpec ProductionSpec {
      get => productionSpec;
      set => productionSpec = value;
    }

    public StoryStationObjectStorageSpec StorageSpec {
      get => storageSpec;
      set => storageSpec = value;
    }

    public StoryStationObjectBuildSpec BuildSpec {
      get => buildSpec;
      set => buildSpec = value;
    }

    public StoryStationObjectTaxSpec TaxSpec {
      get => taxSpec;
      set => taxSpec = value;
    }

    public StoryStationObjectAvailabilitySpec AvailabilitySpec {
      get => availabilitySpec;
      set => availabilitySpec = value;
    }

    public StoryStationObjectFlowSpec FlowSpec {
      get => flowSpec;
      set => flowSpec = value;
    }

    public StoryStationObjectWorkSpec WorkSpec {
      get => workSpec;
      set => workSpec = value;
    }

    public bool HiddenAtView {
      get => hiddenAtView;
      set => hiddenAtView = value;
    }

    public bool HiddenHudStatus {
      get => hiddenHudStatus;
      set => hiddenHudStatus = value;
    }

    public Sprite Icon {
      get => icon;
      set => icon = value;
    }

    public Sprite Sprite {
      get => sprite;
      set => sprite = value;
    }

    public Vector2Int SpritePreviewOffset {
      get => spritePreviewOffset;
      set => spritePreviewOffset = value;
    }

    public Vector2Int HudTopOffset {
      get => hudTopOffset;
      set => hudTopOffset = value;
    }

    public List<StoryResource> HudResourcesAlwaysShown {
      get => hudResourcesAlwaysShown;
      set => hudResourcesAlwaysShown = value;
    }

    public Sprite SpriteMask {
      get => spriteMask;
      set => spriteMask = value;
    }

    public Vector2Int[] InsidePivots {
      get => insidePivots;
      set => insidePivots = value;
    }

    public StoryStationObjectChild[] Children {
      get => children;
      set => children = value;
    }

    public StoryVisitPattern SpawnVisit {
      get => spawnVisit;
      set => spawnVisit = value;
    }

    public int SpawnCount {
      get => spawnCount;
      set => spawnCount = value;
    }

    public int Sort {
      get => sort;
      set => sort = value;
    }

    public int MaxCapacity {
      get => maxCapacity;
      set => maxCapacity = value;
    }

    public int VisibilityMaxDistance {
      get => visibilityMaxDistance;
      set => visibilityMaxDistance = value;
    }

    public GameResources Resources {
      get => resources;
      set => resources = value;
    }

    public Grid ViewGrid {
      get => viewGrid;
      set => viewGrid = value;
    }

    public ColorSchemaVariants[] ColorSchemaVariants {
      get => colorSchemaVariants;
      set => colorSchemaVariants = value;
    }

    public float NeedRepairServiceFactor {
      get => needRepairServiceFactor;
      set => needRepairServiceFactor = value;
    }

    /// <summary>
    /// The getter returns the translation of the stored key; the setter stores the raw key without
    /// translating.
    /// </summary>
    public string Description {
      get => L18N.T(description);
      set => description = value;
    }

    public string Title {
      get => L18N.T(title);
      set => title = value;
    }

    public SFX ProcessingSound {
      get => processingSound;
      set => processingSound = value;
    }

    public bool ProcessingSoundLoop {
      get => processingSoundLoop;
      set => processingSoundLoop = value;
    }

    public bool ProcessingTalkSound {
      get => processingTalkSound;
      set => processingTalkSound = value;
    }

    public bool ProcessingTalkSoundLoop {
      get => processingTalkSoundLoop;
      set => processingTalkSoundLoop = value;
    }

    public SFX IdleSound {
      get => idleSound;
      set => idleSound = value;
    }

    public bool IdleSoundLoop {
      get => idleSoundLoop;
      set => idleSoundLoop = value;
    }

    public SFX BrokenSound {
      get => brokenSound;
      set => brokenSound = value;
    }

    public GameObject CustomPrefabView {
      get => customPrefabView;
      set => customPrefabView = value;
    }

    public bool ProcessingOnProduction {
      get => processingOnProduction;
      set => processingOnProduction = value;
    }

    public bool BackFrontFrameEnabled {
      get => backFrontFrameEnabled;
      set => backFrontFrameEnabled = value;
    }

    public bool FrameAlwaysOnFront {
      get => frameAlwaysOnFront;
      set => frameAlwaysOnFront = value;
    }

    public bool Inventoriable {
      // True only when this asset allows it and the global inventory is enabled.
      get => inventoriable && GameInventory.Enabled;
      set => inventoriable = value;
    }

    public bool IsTracked => tracked;

    public int Weight {
      get => weight;
      set => weight = value;
    }

    public bool AbilitySwitchDisabled {
      get => abilitySwitchDisabled;
      set => abilitySwitchDisabled = value;
    }

    public bool InteractAsInside {
      get => interactAsInside;
      set => interactAsInside = value;
    }

    public int PriorityMultiplier {
      get => priorityMultiplier;
      set => priorityMultiplier = value;
    }

    public StationInterestPoint InterestPoint {
      get => interestPoint;
      set => interestPoint = value;
    }

    public AbstractStoryStationObjectBehaviour[] Behaviours {
      get => behaviours;
      set => behaviours = value;
    }

    public bool HorizontalFlippable {
      get => horizontalFlippable;
      set => horizontalFlippable = value;
    }

    public bool VerticalFlippable {
      get => verticalFlippable;
      set => verticalFlippable = value;
    }
    public bool ElevatorSupported {
      get => elevatorSupported;
      set => elevatorSupported = value;
    }

    public string Name => _name;

    /// <summary>
    /// Caches the asset name for the identity methods and clears every color schema cache whenever
    /// the asset is enabled.
    /// </summary>
    void OnEnable() {
      _name = name;

      for (var i = 0; i < colorSchemaVariants.Length; i++) colorSchemaVariants[i].ClearCache();
    }

    /// <summary>
    /// Fills blank keys from the asset name: lower-cased, spaces turned to dots, parentheses
    /// removed. For example, "Coffee Machine (Big)" gives "station.object.coffee.machine.big" and
    /// the same key plus ".desc". Keys that are already set are left alone.
    /// </summary>
    void OnValidate() {
      if (string.IsNullOrWhiteSpace(title))
        title = "station.object." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "");

      if (string.IsNullOrWhiteSpace(description))
        description = "station.object." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "") + ".desc";
    }

    /// <summary>
    /// True if any tag equals the argument under OrdinalIgnoreCase, so "Bar" matches "bar".
    /// </summary>
    public bool HasTag(string tag) => tags.Any(s => string.Equals(tag, s, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Divides the sprite's pixel rect by VIEW_CELL_SIZE and rounds each axis up, so a partly
    /// covered cell counts as a whole one. For a cell size of 16, a 40×16 sprite gives 2.5×1, which
    /// becomes 3 columns by 1 row. The result is also stored in viewGrid; without a sprite the
    /// stored grid is returned unchanged.
    /// </summary>
    Grid CalcViewGrid() {
      if (sprite) {
        var viewSizes = sprite.rect.size / Constants.VIEW_CELL_SIZE;
        return viewGrid = new Grid { columns = Mathf.CeilToInt(viewSizes.x), rows = Mathf.CeilToInt(viewSizes.y) };
      }

      return viewGrid;
    }

    /// <summary>
    /// Reports whether a state has frames of its own, not whether GetSprites returns something.
    /// DEFAULT and IDLE are always true because GetSprites always yields at least the base sprite
    /// for them. The other three states need their own non-empty arrays, and any unlisted state is
    /// false.
    /// </summary>
    public bool HasSprites(ObjectAnimationState state) {
      switch (state) {
        case ObjectAnimationState.DEFAULT:
          return true;
        case ObjectAnimationState.IDLE:
          return true;
        case ObjectAnimationState.PROCESSING:
          return processingSprites is { Length: > 0 };
        case ObjectAnimationState.BROKEN:
          return brokenSprites is { Length: > 0 };
        case ObjectAnimationState.NEED_REPAIR:
          return needRepairSprites is { Length: > 0 };
      }

      return false;
    }

    /// <summary>
    /// Splits interleaved frames, with even indices as backs and odd as fronts. Six idle frames
    /// give frameSize 3, backs from 0, 2 and 4, and fronts from 1, 3 and 5. An odd count throws for
    /// every state except DEFAULT. A single DEFAULT sprite yields one back and a null front.
    /// </summary>
    public KeyValuePair<Sprite[], Sprite[]> GetBackFrontSprites(ObjectAnimationState state) {
      var sprites = GetSprites(state);
      var frameSize = Mathf.CeilToInt(sprites.Length / 2f);
      var backs = new Sprite[frameSize];
      var fronts = new Sprite[frameSize];

      if (sprites.Length % 2 != 0 && state != ObjectAnimationState.DEFAULT)
        // SPRITES AMOUNT MOD 2 = 0
        throw new Exception($"To get back + front sprites, their amount mod 2 should be equal 0, length = {sprites.Length} of {state}");

      // Integer division i / 2 maps each back/front pair to the same slot in both output arrays.
      for (var i = 0; i < sprites.Length; i++)
        if (i % 2 == 0)
          backs[i / 2] = sprites[i];
        else fronts[i / 2] = sprites[i];

      return new KeyValuePair<Sprite[], Sprite[]>(backs, fronts);
    }

    /// <summary>
    /// Fallback chain: PROCESSING and NEED_REPAIR fall back to IDLE, IDLE falls back to a
    /// one-element array of the base sprite, and BROKEN falls back to DEFAULT. Configured states
    /// return the serialized array itself, so callers share it with the asset.
    /// </summary>
    public Sprite[] GetSprites(ObjectAnimationState state) {
      switch (state) {
        case ObjectAnimationState.DEFAULT:
          // With back/front frames on, DEFAULT becomes the first back/front pair of the idle
          // frames, so GetBackFrontSprites(DEFAULT) yields one back and one front. Fewer than two
          // idle frames drop through to the single base sprite.
          if (BackFrontFrameEnabled) {
            var idleSprites = GetSprites(ObjectAnimationState.IDLE);
            if (idleSprites.Length >= 2) return new[] { idleSprites[0], idleSprites[1] };
          }

          return new[] { sprite };

        case ObjectAnimationState.IDLE:
          return idleSprites is { Length: > 0 } ? idleSprites : new[] { sprite };

        case ObjectAnimationState.PROCESSING:
          return processingSprites is { Length: > 0 } ? processingSprites : GetSprites(ObjectAnimationState.IDLE);

        case ObjectAnimationState.BROKEN:
          return brokenSprites is { Length: > 0 } ? brokenSprites : GetSprites(ObjectAnimationState.DEFAULT);

        case ObjectAnimationState.NEED_REPAIR:
          return needRepairSprites is { Length: > 0 } ? needRepairSprites : GetSprites(ObjectAnimationState.IDLE);

        default:
          return new[] { sprite };
      }
    }

    /// <summary>
    /// Frame time for a state's animation, chosen by state alone, even when GetSprites has
    /// substituted another state's frames.
    /// </summary>
    public float GetFrameTime(ObjectAnimationState state) {
      switch (state) {
        case ObjectAnimationState.IDLE:
          return idleFrameTime;
        case ObjectAnimationState.PROCESSING:
          return processingFrameTime;
        case ObjectAnimationState.NEED_REPAIR:
          return needRepairFrameTime;
        case ObjectAnimationState.BROKEN:
          return brokenFrameTime;
        default:
          return idleFrameTime;
      }
    }

    /// <summary>
    /// Every object of this kind can be inspected; the inspector reads its translated title,
    /// description and icon.
    /// </summary>
    public bool IsAbleToInspect() => true;

    public Support.IInspectable GetInspectable() => this;

    public string GetInspectedTitle() => Title;

    public string GetInspectedDescription() => Description;

    public Sprite GetInspectedImage() => Icon;

    /// <summary>
    /// Out-of-range slots get the horizontal middle of the sprite at height 0, truncated to an int.
    /// For example, a sprite 45 wide gives (22, 0).
    /// </summary>
    public Vector2Int FetchInsidePivot(int pivotSlot) =>
        pivotSlot >= InsidePivots.Length
            ? new Vector2Int((int)(Sprite.rect.size.x / 2f), 0)
            : InsidePivots[pivotSlot];

    /// <summary>
    /// Context-free variant: omits the inventory count line.
    /// </summary>
    public string ToRichText() => ToRichText(false);

    /// <summary>
    /// Builds the inspector text as a list of lines and joins them at the end. Blank-string entries
    /// are dropped, while the " " spacer lines survive and separate sections. Section order is
    /// fixed: title, inventory count, description wrapped at 60, required marker, interests,
    /// modificator rules, then levels, passives, production, session output, consumption, storage,
    /// visitor gains, traits, fees, session time, job, tech, cost, build time and behaviours.
    /// </summary>
    public string ToRichText(bool withContext) {
      var lines = new List<string> { RichTexts.Bolded(((Support.IInspectable)this).GetInspectedTitle()) };
      // The count line appears only when context is requested and the object is inventoriable, and
      // reads how many of this object the inventory holds.
      if (Inventoriable & withContext) {
        var count = Deps.Inventory.Apply(it => it.Get(this).Count, 0);
        lines.Add(
            $"{RichTexts.Icon("contained-liquid")} {L18N.T("available.count.label", RichTexts.Colored(RichTexts.Bolded(count), Color.yellow))}");
      }
      lines.Add(
          RichTexts.Colored(((Support.IInspectable)this).GetInspectedDescription().WordWrapped(60),
              Colors.LightGray));
      // Flags the object as required when any of its session resource effects has a type marked
      // Required.
      if (SessionSpec.ResourceEffects.Any(it => it.Type.Required))
        lines.Add(RichTexts.Bolded(RichTexts.Colored(L18N.T("object.required.to.visit.label"), Color.yellow)));

      // The interest line is added only when formatting returns non-null.
      var formattedInterests = GameInterests.Format(GameInterests.Of(this));
      if (formattedInterests != null)
        lines.Add($"{RichTexts.Icon("visitor-person")} {L18N.T("gm.label.interest.what.label", formattedInterests)}");

      // Modificator objects get an explanation line; the category and object restrictions are
      // listed only when their arrays are non-null and non-empty, since ?. makes a null array fail
      // the > 0 test.
      if (SessionSpec.Modificator) {
        lines.Add(
            $"{RichTexts.Colored(L18N.T("station.object.modificator"), Color.cyan)}\n  {RichTexts.Colored(L18N.T("station.object.modificator.desc"), Colors.LightGray)}");
        if (SessionSpec.ModificatorOnlyCategories?.Length > 0)
          lines.Add(
              $"  {L18N.T("station.object.affects.only.objects.from.categories")}: {string.Join(", ", ((IEnumerable<StoryStationBlockCategory>)SessionSpec.ModificatorOnlyCategories).Select(it => RichTexts.Bolded(it.Title)))}");
        if (SessionSpec.ModificatorOnlyObjects?.Length > 0)
          lines.Add(
              $"  {L18N.T("station.object.affects.only.objects")}: {string.Join(", ", ((IEnumerable<StoryStationObject>)SessionSpec.ModificatorOnlyObjects).Select(it => RichTexts.Bolded(it.Title)))}");
      }

      // The derived lists work as follows. Giving keeps only positive session effects, or all of
      // them for a modificator, so its negative deltas show too. Produces and consumes merge the
      // object's and protagonists' production effects and split them by sign, so zero values
      // appear in neither.
      var levels = Resources.Filtered(it => it.Type.IsAsLevel).GetAllPublic();
      var passives = Resources.Filtered(it => it.Type.Passive).GetAllPublic();
      var giving = SessionSpec.ResourceEffects
          .Filtered(resource => SessionSpec.Modificator || resource.Value > 0)
          .GetAllPublic();
      var produces = ProductionSpec.ResourceEffects.Plus(ProductionSpec.ProtagonistsResourceEffects)
          .Filtered(resource => resource.Value > 0).GetAllPublic();
      var consumes = ProductionSpec.ResourceEffects.Plus(ProductionSpec.ProtagonistsResourceEffects)
          .Filtered(resource => resource.Value < 0).GetAllPublic();
      // Stored resources are the union of storage resources, positively produced types and
      // per-session production types. Duplicates are removed, and a type is kept only if Resources
      // has it, each shown with Resources' maximum as its capacity.
      var contains = StorageSpec.Resources.Concat(ProductionSpec.ResourceEffects.Filtered(it => it.Value > 0)
                                                      .GetTypes()
                                                      .Concat(ProductionSpec.SessionProductionEffects))
          .Distinct()
          .Where(it => Resources.Has(it))
          .Select(resource => new GameResource(resource, Resources.GetMax(resource)))
          .ToArray();
      // Pairs each per-session production type with the matching value from the session spec's
      // object resource effects.
      var sessionProduces = ProductionSpec.SessionProductionEffects.Select(resource =>
          new GameResource(resource, SessionSpec.ObjectResourceEffects.Get(resource).Value)).ToArray();

      // Both the level and passive sections render each entry as its type title in light gray,
      // followed by a spacer line.
      if (levels.Count > 0) {
        var linksString = RichTexts.Links(levels, "  ", true, "", null,
            linkable => !(linkable is GameResource resource)
                ? ""
                : RichTexts.Colored(resource.Type.Title, Colors.LightGray));
        lines.Add(L18N.T("game.levels.what.label", linksString));
        lines.Add(" ");
      }

      if (passives.Count > 0) {
        var linksString = RichTexts.Links(passives, "  ", true, "", null,
            linkable => !(linkable is GameResource resource)
                ? ""
                : RichTexts.Colored(resource.Type.Title, Colors.LightGray));
        lines.Add(L18N.T("game.passives.what.label", linksString));
        lines.Add(" ");
      }

      // The "every N min" header is printed once: here when something is produced, or in the
      // consume block when nothing is. The spacer after production is skipped when consumption
      // follows, so the two stay one block.
      if (produces.Count > 0) {
        lines.Add(L18N.T("time.every.min.label", RichTexts.Bolded(ProductionSpec.ProductionTime)));
        lines.Add(
            "  " +
            L18N.T("produces.what.label",
                RichTexts.Links(produces, "  ", false, "", null, null, true)));
        if (consumes.Count == 0)
          lines.Add(" ");
      }

      if (sessionProduces.Length != 0) {
        lines.Add(L18N.T("every.session.label"));
        lines.Add("  " +
                  L18N.T("produces.what.label",
                      RichTexts.Links(sessionProduces, "  ", false, "", null, null, true)));
      }

      if (consumes.Count > 0) {
        if (produces.Count == 0)
          lines.Add(L18N.T("time.every.min.label", RichTexts.Bolded(ProductionSpec.ProductionTime)));
        lines.Add(
            "  " +
            L18N.T("consumes.what.label",
                RichTexts.Links(consumes, "  ", false, "", null, null, true)));
        lines.Add(" ");
      }

      if (contains.Length != 0) {
        lines.Add("  " +
                  L18N.T("stores.what.label",
                      RichTexts.Links(contains, "  ", false, "", null, null, true)));
        lines.Add(" ");
      }

      // For modificators, up to two gains stay on the label line and more than two move to their
      // own line; non-modificators put the list inside one translated sentence.
      if (giving.Count > 0) {
        if (SessionSpec.Modificator) {
          lines.Add(
              L18N.T("station.object.modificator.give.visitors.label") + ":" +
              (giving.Count <= 2
                  ? $" {RichTexts.Links(giving, "  ", false, "", null, null, true)}"
                  : ""));
          if (giving.Count > 2)
            lines.Add(RichTexts.Links(giving, "  ", false, "", null, null, true));
        } else
          lines.Add(
              L18N.T("gives.visitors.what.label",
                  RichTexts.Links(giving, "  ", false, "", null, null, true)));
      }

      if (SessionSpec.Traits.Length != 0) {
        lines.Add(" ");
        lines.Add(L18N.T("influences.visitors.traits.label"));
        foreach (var trait in SessionSpec.Traits) lines.Add($"  {trait.ToRichText()}");
        lines.Add(" ");
      }

      // Fees follow the same two-item layout rule as gains for modificators.
      var costsList = SessionSpec.CostResources.GetAllPublic();
      if (costsList.Count > 0) {
        if (SessionSpec.Modificator) {
          lines.Add(
              L18N.T("station.object.modificator.fee.label") + ":" +
              (costsList.Count <= 2 ? $" {RichTexts.Links(costsList, "  ", false, "", null, null, true)}" : ""));
          if (costsList.Count > 2) lines.Add(RichTexts.Links(costsList, "  ", false, "", null, null, true));
        } else
          lines.Add(L18N.T("fee.for.usage.label", RichTexts.Links(costsList, "  ", false, "", null, null, true)));
      }

      // A modificator shows a signed delta, so 5 gives "+5" and -3 gives "-3". Other objects show
      // the time only when their session spec is enabled. Zero prints nothing.
      var sessionTime = SessionSpec.SessionTime;
      if (sessionTime != 0)
        if (SessionSpec.Modificator)
          lines.Add(L18N.T("station.object.modificator.session.time.label",
              RichTexts.Bolded(sessionTime > 0 ? $"+{sessionTime}" : $"{sessionTime}")));
        else if (SessionSpec.Enabled)
          lines.Add(L18N.T("usage.session.time.label", RichTexts.Bolded(sessionTime)));

      if (WorkSpec.Enabled) {
        lines.Add(" ");
        var workJob = WorkSpec.Type;
        // Hours are zero-padded to two digits, so a job from 9 to 17 prints "09:00-17:00", and the
        // break is formatted the same way.
        var workBreak = $"{workJob.BreakStartHour:00}:00-{workJob.BreakEndHour:00}:00";
        var workTime = $"{workJob.StartHour:00}:00-{workJob.EndHour:00}:00";
        lines.Add(L18N.T("job.for.label", RichTexts.Icon(workJob.Icon) + RichTexts.Bolded(workJob.Title)));
        lines.Add("  " + L18N.T("work.time.label", RichTexts.Colored(workTime, Color.yellow)));
        lines.Add("  " + L18N.T("break.time.label", RichTexts.Colored(workBreak, Color.yellow)));
      }

      lines.Add(" ");

      // The tech line is added only when the universe dependency is available and some tech lists
      // this object as its unlock.
      if (Deps.Universe) {
        var tech = Deps.Universe.Get.Tech.FindTechByUnlockObject(this);
        if (tech != null)
          lines.Add(
              $"{RichTexts.Icon("blueprint-roll")} {L18N.T("requires.tech.label", RichTexts.Bolded(RichTexts.Link(tech, false)))}");
      }

      // Only non-inventoriable objects show a build cost; inventoriable ones show their held count
      // instead, when context is requested.
      if (!Inventoriable) {
        var resources = GameCosts.Of(this);
        if (resources.IsNotEmpty())
          lines.Add(
              L18N.T("cost.label",
                  RichTexts.Links(resources, "  ", false, "", null, null, true)));
      }

      if (BuildSpec.BuildTime > 0)
        lines.Add(L18N.T("construction.time.label", RichTexts.Bolded($"{BuildSpec.BuildTime}")));

      // Behaviours may be null; each behaviour with non-blank text is preceded by a spacer line.
      if (Behaviours != null)
        foreach (var behaviour in Behaviours) {
          var behaviourString = behaviour.ToRichText();
          if (!string.IsNullOrWhiteSpace(behaviourString)) {
            lines.Add(" ");
            lines.Add(behaviourString);
          }
        }

      return string.Join("\n", lines.Where(it => !string.IsNullOrEmpty(it)));
    }

    /// <summary>
    /// The ID is the fixed prefix plus the cached asset name, so two assets with the same name
    /// share an ID.
    /// </summary>
    public string GetLinkID() => "stationObject:" + _name;

    public string GetLinkName() => Title;

    public string GetLinkSignName() => GetLinkName();

    /// <summary>
    /// Every station object links with the same fixed icon from IconPacks rather than its own
    /// sprite.
    /// </summary>
    public Sprite GetLinkIcon() => IconPacks.Get("unitaz-classic");

    public Color? GetLinkColor() => Color.cyan;

    public string GetInventoryTitle() => Title;

    public string GetInventoryType() => "stationObject";

    /// <summary>
    /// Uses the same cached name as the link ID, so inventory entries and links identify the asset
    /// alike.
    /// </summary>
    public string GetInventoryObjectCode() => _name;

    public int GetInventoryWeight() => Weight;

    public enum InteractKindVariant {
      NONE,
      SEAT,
      TRASH,
      INTERACT,
      HIDE,
      INSIDE,
      IDLE,
      SEAT_INSIDE,
      SEAT_NEAR,
      FREEZE,
      WALK,
      CUSTOM
    }

    public enum InteractHeadKindVariant {
      NONE,
      TALK,
      SLEEP,
      SLEEP_PARTLY
    }

    public enum PlaceKindVariant {
      FLOOR,
      WALL,
      CEILING,
      CORRIDOR,
      FREE,
      OBJECT,
      /// <summary>
      /// Base is an alias with FLOOR's underlying value, so both names compare equal.
      /// </summary>
      Base = FLOOR
    }
  }
}
