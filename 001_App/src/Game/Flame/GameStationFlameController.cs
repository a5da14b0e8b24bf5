/*
 * Drives fire on the space station on every universe tick. Each placeable object gets flame-size
 * and flame-power resources, and a burning object grows by its power, loses strength, may ignite a
 * neighbour, and is replaced by debris once burned down. EnsureFlame maps the current size to a
 * configured option, sets the service/move locks and the "burning" breakdown, and keeps one flame
 * GameObject per object Uid in the shared flames dictionary, which NewUniverseTimeScale and
 * DestroyFlame also use. For each block, the summed flame size gives a chance to send visitor
 * personas into FEAR_OF_FIRE, while firefighter races get PUT_OF_FIRE when their visit starts.
 * Handlers are added in Awake and removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story.StationObject;
using App.Game.World.System;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Unity.Ext;
using IngameDebugConsole;
using UnityEngine;

namespace App.Game.Flame
{
    [Obsolete("Use GameStationFlameSystem instead")]
    public class GameStationFlameController : MonoBehaviour
    {

        /// <summary>
        /// Races that fight fires: they get PUT_OF_FIRE when their visit starts and are left out of
        /// the panic pass in Tick.
        /// </summary>
        [SerializeField]
        private AlienRace[] firefighterRaces;

        /// <summary>
        /// Per-object fire size; when it is unset, Tick does nothing and FireObject returns early.
        /// </summary>
        [SerializeField]
        private App.DataTypes.Story.StoryResource flameSizeResource;

        /// <summary>
        /// Per-object burn strength: FireObject adds it to the flame size and scales the strength
        /// damage by it, and EnsureFlame passes it on to a neighbour it ignites.
        /// </summary>
        [SerializeField]
        private App.DataTypes.Story.StoryResource flamePowerResource;

        /// <summary>
        /// Written into flame power only when Tick first creates that resource on an object.
        /// </summary>
        [SerializeField]
        private int defaultFlamePowerValue = 5;

        /// <summary>
        /// Size ranges mapped to flame visual, sound, damage, spread and achievement; GetFireOption
        /// takes the first option whose [MinFlameSize, MaxFlameSize) range holds the size, so order
        /// matters where ranges overlap.
        /// </summary>
        [SerializeField]
        private GameStationFlameSystemOption[] flameOptions;

        /// <summary>
        /// Debris candidates for DestroyFireObject, matched by place kind and by the burned
        /// object's grid size; the first match wins.
        /// </summary>
        [SerializeField]
        private GameStationFlameSystemTrashOption[] trashOptions;

        // object flame objectInfo link
        private readonly IDictionary<string, GameObject> flames = new Dictionary<string, GameObject>();


        /// <summary>
        /// Subscriptions go to the global trigger bus and stay until OnDestroy removes the same
        /// handlers.
        /// </summary>
        private void Awake()
        {
            GameUniverse.Triggers.On("Tick", Tick);
            GameUniverse.Triggers.On("TimeScale", NewUniverseTimeScale);
            GameUniverse.Triggers.On("StartVisit", StartVisit);
        }

        private void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
            GameUniverse.Triggers.Off("TimeScale", NewUniverseTimeScale);
            GameUniverse.Triggers.Off("StartVisit", StartVisit);
        }

        /// <summary>
        /// A persona that is neither a firefighter nor a visitor gets no fire goal.
        /// </summary>
        private void StartVisit(string s, object argument)
        {
            if (argument is GamePersonaVisit visit)
            {
                if(firefighterRaces != null && firefighterRaces.Contains(visit.Race))
                    visit.Nature.AddGoal(Visit.Goal.GameStationFlameGoals.PUT_OF_FIRE);
                else
                if(visit.IsVisitor)
                    visit.Nature.AddGoal(Visit.Goal.GameStationFlameGoals.FEAR_OF_FIRE);
            }
        }

        /// <summary>
        /// Arguments that are not float are ignored. A scale at or below 0.001 counts as paused: 0
        /// pauses each flame's looping sound, and 1 resumes it.
        /// </summary>
        private void NewUniverseTimeScale(string s, object argument)
        {
            if (argument is float tScale)
            {
                foreach (var objectToPair in flames)
                {
                    if (objectToPair.Value.TryGetComponent(out ProcedureSpriteAnimator animator))
                    {
                        animator.TimeScale = tScale;
                    }
                    if(tScale <= 0.001f)
                        SFX.PausePlaying(objectToPair.Value);
                    else
                        SFX.UnPausePlaying(objectToPair.Value);
                }
            }
        }

        /// <summary>
        /// Runs only once the space station dependency exists. Each pass first advances every fire,
        /// then rolls panic for each block.
        /// </summary>
        private void Tick()
        {
            if (flameSizeResource == null)
                return;
            Deps.SpaceStation.OnExists((GameSpaceStation station) =>
            {
                // Any exception is logged by its message only and ends the rest of this tick's
                // pass; the next tick starts over.
                try
                {

                    foreach (var objectInfo in station.AllObjects)
                    {
                        // Corridor and free-placed objects never burn, and neither do objects
                        // without resources.
                        if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.CORRIDOR
                            || objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE
                            || objectInfo.Resources == null
                           )
                            continue;

                        // Registered on every tick, so objects added since the last tick also get
                        // the "Burn" action.
                        objectInfo.RegisterAction("Burn", ObjectFireAction);

                        if (!objectInfo.Resources.TryGet(flameSizeResource, out var flameSize))
                            flameSize = objectInfo.Resources.GetOrCreate(flameSizeResource);

                        // Flame power is seeded only when it is created, so values changed
                        // elsewhere survive later ticks.
                        if (!objectInfo.Resources.TryGet(flamePowerResource, out var flamePower))
                        {
                            flamePower = objectInfo.Resources.GetOrCreate(flamePowerResource);
                            flamePower.Set(defaultFlamePowerValue, objectInfo.Resources);
                        }


                        // A non-null option means the size lies in a burning range, so the fire
                        // grows by its power each tick. With the default 5 it goes 10, 15, 20 and
                        // so on, until it leaves every range or reaches the resource max.
                        if (EnsureFlame(objectInfo, flameSize.Value) != null)
                        {
                            FireObject(objectInfo, flamePower.Value);
                        }

                    }

                    // The panic pass runs after growth, so it sees this tick's sizes.
                    foreach (var blockInfo in station.AllBlocks)
                    {
                        var blockSum = 0;
                        for (var i = 0; i < blockInfo.Objects.Count; i++)
                        {
                            var objectInfo = blockInfo.Objects[i];
                            if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.CORRIDOR
                                || objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE
                                || !objectInfo.Resources.TryGet(flameSizeResource, out var flameSizeValue)
                               )
                                continue;
                            blockSum += flameSizeValue.Value;

                        }
                        // The chance rises linearly with the block's total flame: a sum of 250
                        // gives 0.25 per tick, and sums of 3 or less never cause panic.
                        var panicFactor = blockSum * 0.001f;


                        if (blockSum > 3 && GameRandom.Default.IsTrue(panicFactor) )
                        {
                            var visits = blockInfo.FindVisits();
                            foreach (var visitInfo in visits)
                            {
                                // Skips personas already fleeing fire or the block, or already
                                // heading to another block, so they are not retargeted on every
                                // tick.
                                if (
                                    visitInfo.CurrentTarget?.Goal == Visit.Goal.GameStationFlameGoals.FEAR_OF_FIRE
                                    || visitInfo.CurrentTarget?.Goal == App.Game.Visit.Goal.Goals.ESCAPE_FROM_BLOCK
                                    || (visitInfo.CurrentTarget?.Block != null
                                        && visitInfo.CurrentTarget?.Block != visitInfo.StationBlock)
                                   )
                                    continue;

                                // Only visitor species that are not firefighters panic; their
                                // current session is cut off before the fear target is applied on
                                // the block they stand in.
                                if (visitInfo.Race.Species.Data.IsVisitor
                                    && !(firefighterRaces != null && firefighterRaces.Contains(visitInfo.Race)))
                                {
                                    visitInfo.EndSession(true,true);

                                    visitInfo.ApplyTarget(new App.Game.Visit.Support.GamePersonaTarget(visitInfo.StationBlock, Visit.Goal.GameStationFlameGoals.FEAR_OF_FIRE));
                                }
                            }

                        }

                    }

                }
                catch (Exception ex)
                {
                    Debug.LogWarning(ex.Message);
                }


            });
        }

        /// <summary>
        /// Handler for the "Burn" object action: null burns by 1, an int burns by that amount, and
        /// anything else throws.
        /// </summary>
        private void ObjectFireAction(GameSpaceStation.StationObjectInfo objectInfo, object arg)
        {
            switch (arg)
            {
                case null:
                    FireObject(objectInfo);
                    break;
                case int value:
                    FireObject(objectInfo, value);
                    break;
                default:
                    throw new Exception("argument of action must be int or null");
            }
        }

        /// <summary>
        /// One burn step: raises the flame size by amount, refreshes the visual through
        /// EnsureFlame, then damages strength. It does nothing for types tagged anti-fire or for
        /// objects without flame power. A size outside every option range stops the step before any
        /// damage.
        /// </summary>
        public void FireObject(GameSpaceStation.StationObjectInfo objectInfo, int amount = 1)
        {
            if (objectInfo.Type.HasTag("anti-fire"))
                return;
            if (flameSizeResource && objectInfo.Resources.TryGet(flamePowerResource, out var flamePower))
            {
                var flameSize = objectInfo.Resources.Inc(flameSizeResource, amount);
                var currentFlameOption = EnsureFlame(objectInfo, flameSize.Value);
                if (currentFlameOption == null)
                    return;

                Deps.Story.OnExists((App.DataTypes.Story.Story story) =>
                {
                    // Damage is round(power × DamageFactor): power 5 with factor 0.6 removes 3
                    // strength, and dropping below the resource type's minimum burns the object
                    // down.
                    if (story.ObjectStrengthResource && objectInfo.Resources.TryGet(story.ObjectStrengthResource, out var destructionResource))
                    {
                        destructionResource.Dec(Mathf.RoundToInt(flamePower.Value * currentFlameOption.DamageFactor));
                        if (destructionResource.Value < destructionResource.Type.Min)
                        {
                            DestroyFireObject(objectInfo);

                        }
                    }
                });

                // Reaching the flame size maximum also burns the object down; the "burned" tag
                // check in DestroyFireObject stops a second call in the same step from acting
                // again.
                if (flameSize.Value >= objectInfo.Resources.GetMax(flameSizeResource))
                {
                    DestroyFireObject(objectInfo);
                }
            }
        }

        /// <summary>
        /// Returns null when no range holds the size, which callers treat as not burning.
        /// </summary>
        private GameStationFlameSystemOption GetFireOption(int flameSize)
        {
            foreach (var option in flameOptions)
            {
                if (flameSize >= option.MinFlameSize && flameSize < option.MaxFlameSize)
                    return option;
            }

            return null;
        }

        /// <summary>
        /// Brings the object's locks, breakdown, spread and flame visual in line with flameSize,
        /// and returns the matching option. It returns null for destroyed or non-burning objects;
        /// for a destroyed object it only removes the dictionary entry.
        /// </summary>
        private GameStationFlameSystemOption EnsureFlame(GameSpaceStation.StationObjectInfo objectInfo, int flameSize)
        {
            flames.TryGetValue(objectInfo.Uid, out var prototype);
            if (objectInfo.State == GameSpaceStation.StationObjectInfoState.DESTROYED)
            {
                flames.Remove(objectInfo.Uid);
                return null;
            }

            var option = GetFireOption(flameSize);

            // Applied on every call, not only when the state changes, so service, movement and the
            // breakdown follow the size on each tick.
            if (option == null)
            {
                objectInfo.UnlockService("flame");
                objectInfo.UnlockMove("flame");
                objectInfo.RemoveBreakdown("burning");
            }
            else
            {
                objectInfo.LockService("flame");
                objectInfo.LockMove("flame");
                objectInfo.AddBreakdown("burning");
            }

            if (option == null)
            {
                if (prototype != null)
                    DestroyFlame(objectInfo);
            }
            else
            {
                // Spread: with InfluenceChance, one random neighbour within DistanceOfInfluence
                // that sits in a block and is past NEW and BUILDING is burned with this object's
                // power. That FireObject call runs EnsureFlame on the neighbour, so fire can chain
                // further within the same tick.
                if (option.DistanceOfInfluence > 0 && GameRandom.Default.IsTrue(option.InfluenceChance))
                {
                    var neighborInfo = objectInfo.Block
                             .FindNeighborAllObjects(objectInfo, option.DistanceOfInfluence)
                             .Where(info => info.PlaceWhere == GameStationPlaceWhere.BLOCK)
                             .Where(info =>
                             {
                                 return info.State != GameSpaceStation.StationObjectInfoState.NEW && info.State != GameSpaceStation.StationObjectInfoState.BUILDING;
                             })
                             .Randomized()
                             .FirstOrDefault();

                    if (neighborInfo != null && objectInfo.Resources.TryGet(flamePowerResource, out var flamePower))
                    {
                        FireObject(neighborInfo, flamePower.Value);
                    }
                }

                // The flame is rebuilt only when it is missing or when the option's prototype
                // changes; comparing names works because the clone is renamed to the prototype
                // name below.
                if (prototype == null || prototype.name != option.Prototype.name)
                {
                    if (prototype != null)
                    {
                        SFX.StopPlaying(prototype);
                        Destroy(prototype);
                    }

                    var flame = Instantiate(option.Prototype, objectInfo.View.Transform);
                    flame.name = option.Prototype.name;


                    if (flame.TryGetComponent(out ProcedureSpriteAnimator animator))
                    {
                        // New flames start at the universe's current time scale, or at 1 when no
                        // universe exists, so they match flames already set by
                        // NewUniverseTimeScale.
                        animator.TimeScale = Deps.Universe.Apply((GameUniverse instance) => instance.TimeScale, 1f);
                    }

                    option.EffectSound.Play(new DmPlayRequest()
                    {
                        Context = flame,
                        Loop = true,
                        Effect3d = true
                    });

                    // Placed in pixels at half the sprite width plus random horizontal jitter and
                    // one sprite height down plus a small random offset, then converted to
                    // relative units and snapped to the pixel grid.
                    var objectSize = objectInfo.Type.Sprite.rect.size;
                    flame.transform.localPosition = new Vector3((objectSize.x / 2f) + GameRandom.Default.Range(-2, 2), -objectSize.y + GameRandom.Default.Range(0, 6)).PixelToRelative();
                    flame.transform.SnapToPixel();

                    Deps.AchievementManager.OnExists((Achievement.AchievementManager instance) =>
                    {
                        instance.Achieve(option.AchievementId);
                    });


                    // Stored only after creation; later calls compare against this entry, and
                    // DestroyFlame removes it.
                    flames[objectInfo.Uid] = flame;
                }
            }

            return option;
        }

        /// <summary>
        /// Stops the sound and destroys the flame; does nothing when the object has no flame entry.
        /// </summary>
        private void DestroyFlame(GameSpaceStation.StationObjectInfo objectInfo)
        {
            if (flames.TryGetValue(objectInfo.Uid, out var flame))
            {
                SFX.StopPlaying(flame);
                Destroy(flame);
                flames.Remove(objectInfo.Uid);
            }
        }

        /// <summary>
        /// Burns an object down once: tags it "burned", ends it as destroyed, removes the flame and
        /// may drop debris. Grid, position and place kind are read before the object is ended.
        /// </summary>
        private void DestroyFireObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            if (objectInfo.HasTag("burned"))
                return;
            var grid = objectInfo.Type.ViewGrid;
            var position = objectInfo.ViewPosition;
            var kind = objectInfo.ViewPlaceKind;

            objectInfo.AddTag("burned");
            objectInfo.EndDestroy(true);
            DestroyFlame(objectInfo);


            // Column and row ranges are half-open: a 3×2 object matches ObjectColumns 3..4 but not
            // 1..3.
            var trashOption =
                trashOptions
                    .Where(option => option.TrashObject != null)
                    .Where((option) => option.TrashObject.PlaceKinds.Contains(kind))
                    .Where((option) =>
                    {
                        return (grid.columns >= option.ObjectColumns.min && grid.columns < option.ObjectColumns.max)
                            && (grid.rows >= option.ObjectRows.min && grid.rows < option.ObjectRows.max);
                    }).FirstOrDefault();

            if (trashOption != null)
            {
                // Debris is centred across the columns with integer division and shifted by the
                // row difference: a 5×3 object at (10, 4) with 2×1 debris gives (11, 6).
                var x = position.x + ((grid.columns - trashOption.TrashObject.ViewGrid.columns) / 2);
                var y = position.y + (grid.rows - trashOption.TrashObject.ViewGrid.rows);

                // Placement can return null; when it succeeds, the debris is finished at once and
                // then flagged for removal.
                var addedObject = objectInfo.Block.AddObject(trashOption.TrashObject, new Vector2Int(x, y));
                if (addedObject != null)
                {
                    addedObject.EndBuild();
                    addedObject.RequireDestroy();
                }
            }
        }
    }
}
