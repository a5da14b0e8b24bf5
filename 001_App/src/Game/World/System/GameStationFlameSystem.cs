/*
 * Simulates fire on station objects during background world ticks. It listens for time-scale
 * changes, to pause or rescale flame animation and sound, and for visit starts, to give arriving
 * visits fire-related goals. Each tick it makes sure eligible objects have flame size and flame
 * power resources, and keeps one flame GameObject per burning object that matches its current size
 * band. Each tick a burning object's size grows by its power. Fire can spread to neighbours,
 * damage object strength and finally replace the object with trash. Per block, the total flame
 * size gives visitors a chance to flee. Unity object work is routed through Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Flame.Visit.Goal;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Unity;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameStationFlameSystem", menuName = "GameWorld/System/GameStationFlameSystem")]
    public class GameStationFlameSystem : GameWorldSystem
    {
        [SerializeField]
        private AlienRace[] firefighterRaces;

        [SerializeField]
        private StoryResource flameSizeResource;

        [SerializeField]
        private StoryResource flamePowerResource;

        [SerializeField]
        private int defaultFlamePowerValue = 5;
        

        [SerializeField]
        private GameStationFlameSystemOption[] flameOptions;

        [SerializeField]
        private GameStationFlameSystemTrashOption[] trashOptions;
       
        /// <summary>
        /// Maps an object's Uid to its spawned flame GameObject. It is written inside Dispatcher
        /// callbacks, read in EnsureFlame to decide whether the view must change, and emptied per
        /// object by DestroyFlame or when the object is found destroyed.
        /// </summary>
        private readonly IDictionary<string, GameObject> flames = new Dictionary<string, GameObject>();
        
        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND;


        protected override void Initialize()
        {
            base.Initialize();
            // These subscriptions must be undone with the same handlers in OnDestroyInstance.
            GameUniverse.Triggers.On("TimeScale", NewUniverseTimeScale);
            GameUniverse.Triggers.On("StartVisit", StartVisit);
        }
        public override void OnDestroyInstance()
        {
            base.OnDestroyInstance();
            GameUniverse.Triggers.Off("TimeScale", NewUniverseTimeScale);
            GameUniverse.Triggers.Off("StartVisit", StartVisit);
        } 
        private void StartVisit(string s, object argument)
        {
            if (!(argument is GamePersonaVisit visit))
            {
                return;
            }
            // Firefighter races get PUT_OF_FIRE and return early, so a firefighter never also
            // receives FEAR_OF_FIRE here, even when it is a visitor.
            if (firefighterRaces!=null && firefighterRaces.Contains(visit.Race))
            {
                visit.Nature.AddGoal(GameStationFlameGoals.PUT_OF_FIRE);
                return;
            }
            if (visit.IsVisitor)
            {
                visit.Nature.AddGoal(GameStationFlameGoals.FEAR_OF_FIRE);
            }
        }
        private void NewUniverseTimeScale(string s, object argument)
        {
            if(argument is float value)
            {
                foreach (GameObject flame in flames.Values)
                {
                    if (flame.TryGetComponent(out ProcedureSpriteAnimator animator))
                    {
                        animator.TimeScale = value;
                    }
                    // A time scale at or below 0.001 counts as paused for sound, while the
                    // animator simply receives the raw value.
                    if (value <= 0.001f)
                    {
                        SFX.PausePlaying(flame);
                    }
                    else
                    {
                        SFX.UnPausePlaying(flame);
                    }
                }
            }
            else
            {
                return;
            }
        }

        protected override void Tick(GameWorld gameWorld)
        {
            var spaceStation = Deps.SpaceStation.GetOrDefault;
            if (spaceStation==null)
            {
                return;
            }
            
            try
            {
                foreach (var objectInfo in spaceStation.AllObjects)
                {
                    // Corridor and free-placed objects, and objects without a resource container,
                    // never take part in burning.
                    if (objectInfo.ViewPlaceKind != StoryStationObject.PlaceKindVariant.CORRIDOR && objectInfo.ViewPlaceKind != StoryStationObject.PlaceKindVariant.FREE && objectInfo.Resources!=null)
                    {
                        // Registration happens on every tick, so objects that appear later in
                        // AllObjects also receive the Burn action.
                        objectInfo.RegisterAction("Burn", ObjectFireAction);
                        
                        if (!objectInfo.Resources.TryGet(flameSizeResource, out GameResource flameSize))
                        {
                            flameSize = objectInfo.Resources.GetOrCreate(flameSizeResource);
                        }
                        // Flame power is set to defaultFlamePowerValue only when it is created
                        // here; an existing value is left untouched.
                        if (!objectInfo.Resources.TryGet(flamePowerResource, out GameResource flamePower))
                        {
                            flamePower = objectInfo.Resources.GetOrCreate(flamePowerResource);
                            flamePower.Set(defaultFlamePowerValue, objectInfo.Resources);
                        }
                        // A non-null option means the size lies in a configured band, i.e. the
                        // object is burning, so it burns further by its own power; a size of 3
                        // with power 5 becomes 8 this tick.
                        if (EnsureFlame(objectInfo, flameSize.Value) != null)
                        {
                            FireObject(objectInfo, flamePower.Value);
                        }
                    }
                }
                foreach (var block in spaceStation.AllBlocks)
                {
                    
                    // Only objects that already carry a flame size resource add to the sum, again
                    // skipping corridor and free places.
                    int flameSizeSum = 0;
                    foreach (var info in block.Objects)
                    {
                        if (info.ViewPlaceKind != StoryStationObject.PlaceKindVariant.CORRIDOR && info.ViewPlaceKind != StoryStationObject.PlaceKindVariant.FREE)
                        {
                            if (info.Resources.TryGet(flameSizeResource, out GameResource flameSize))
                            {
                                flameSizeSum += flameSize.Value;
                            }
                        }
                    }

                    // Each unit of flame adds 0.1% chance per tick, and a sum of 3 or less never
                    // triggers; a sum of 50 gives a 5% roll.
                    float chance = flameSizeSum * 0.001f;
                    if (flameSizeSum>3 && GameRandom.Default.IsTrue(chance))
                    {
                        foreach (var visit in block.FindVisits())
                        {
                            // Visits already afraid, already escaping the block, or targeting a
                            // different block are left alone.
                            if (visit.CurrentTarget?.Goal!= GameStationFlameGoals.FEAR_OF_FIRE && visit.CurrentTarget?.Goal!=Goals.ESCAPE_FROM_BLOCK && (visit.CurrentTarget?.Block==null ||visit.CurrentTarget?.Block==visit.StationBlock))
                            {
                                // Only non-firefighter visitor species flee: their session ends
                                // first, then they get a FEAR_OF_FIRE target in their current
                                // block.
                                if (visit.Race.Species.Data.IsVisitor
                                    && !(firefighterRaces != null && firefighterRaces.Contains(visit.Race)))
                                {
                                    visit.EndSession(true, withDependencies: true);
                                    visit.ApplyTarget(new GamePersonaTarget(visit.StationBlock, GameStationFlameGoals.FEAR_OF_FIRE));    
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception exc)
            {
                // Any exception aborts the rest of this tick, so objects and blocks after the
                // failing one wait until the next tick.
                Debug.LogWarning(exc.Message??"");
            }
        }
        /// <summary>
        /// The Burn action grows fire by 1 when given null and by the given amount for an int; any
        /// other argument type throws.
        /// </summary>
        private void ObjectFireAction(GameSpaceStation.StationObjectInfo objectInfo, object arg)
        { 
           if (arg==null)
           {
               FireObject(objectInfo);
               return;
           }
           else if(arg is int amount)
           {
               FireObject(objectInfo, amount);
               return;
           }
           else
           {
               throw new Exception("argument of action must be int or null");
           }

        }
        /// <summary>
        /// Anti-fire objects never burn. An object also needs a flame power resource, which Tick
        /// creates, so a spread target not yet prepared by Tick is skipped.
        /// </summary>
        private void FireObject(GameSpaceStation.StationObjectInfo objectInfo, int amount = 1)
        {
            if (objectInfo.Type.HasTag("anti-fire"))
            {
                return;
            }
            if (flameSizeResource && objectInfo.Resources.TryGet(flamePowerResource, out GameResource flamePower))
            {
                // Inc returns the resource after incrementing, so the new size picks the flame
                // band.
                var flameSize = objectInfo.Resources.Inc(flameSizeResource, amount);
                var fireOption = EnsureFlame(objectInfo, flameSize.Value);
                if(fireOption ==null)
                {
                    return;
                }
                
                // Damage is the power times the band's DamageFactor, rounded: power 5 with factor
                // 0.4 removes 2 strength. Dropping below the resource type's minimum burns the
                // object down.
                Deps.Story.OnExists((story) =>
                {
                    if (story.ObjectStrengthResource && objectInfo.Resources.TryGet(story.ObjectStrengthResource, out GameResource hp))
                    {
                        hp.Dec(Mathf.RoundToInt(flamePower.Value * fireOption.DamageFactor));
                        if (hp.Value < hp.Type.Min)
                        {
                            DestroyFireObject(objectInfo);
                        }
                    }
                });
                
                // Reaching the maximum flame size also burns the object down, whatever its
                // remaining strength.
                if (flameSize.Value >= objectInfo.Resources.GetMax(flameSizeResource))
                {
                    DestroyFireObject(objectInfo);    
                }
            }
        }
        /// <summary>
        /// Returns the first option whose half-open range [MinFlameSize, MaxFlameSize) holds the
        /// size, so array order decides overlaps; null means no band, i.e. not burning.
        /// </summary>
        private GameStationFlameSystemOption GetFireOption(int flameSize)
        {
            foreach (var option in flameOptions)
            {
                if (flameSize >= option.MinFlameSize && flameSize < option.MaxFlameSize)
                {
                    return option;
                }
            }
            return null;
        }

        
        private GameStationFlameSystemOption EnsureFlame(GameSpaceStation.StationObjectInfo objectInfo, int flameSize)
        {
            // The current flame is read first because later steps compare it with the chosen
            // option; a destroyed object just drops its mapping and reports no fire.
            flames.TryGetValue(objectInfo.Uid, out var oldFlame);
            if (objectInfo.State == GameSpaceStation.StationObjectInfoState.DESTROYED)
            {
                flames.Remove(objectInfo.Uid);
                return null;
            }
            var option = GetFireOption(flameSize);
            // Service, movement and the burning breakdown are all keyed "flame"/"burning", so the
            // unlock path undoes exactly what the burning path added.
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
                if (oldFlame!=null)
                {
                    DestroyFlame(objectInfo);
                }
            }
            else 
            {
                // When the roll succeeds, one random neighbour within the option's distance,
                // placed in the block or on an object and not NEW or BUILDING, catches fire with
                // this object's power. Because FireObject calls back into EnsureFlame, spreading
                // can chain within a single tick.
                if (option.DistanceOfInfluence > 0 && GameRandom.Default.IsTrue(option.InfluenceChance))
                {
                    var processObjectInfo = 
                        objectInfo.Block.FindNeighborAllObjects(objectInfo, option.DistanceOfInfluence)
                            .Where(info => info.PlaceWhere == GameStationPlaceWhere.BLOCK 
                                           || info.PlaceWhere == GameStationPlaceWhere.OBJECT)
                            .Where(info => info.State != GameSpaceStation.StationObjectInfoState.NEW 
                                           && info.State != GameSpaceStation.StationObjectInfoState.BUILDING)
                            .Randomized()
                            .FirstOrDefault();
                    if (processObjectInfo!=null && objectInfo.Resources.TryGet(flamePowerResource, out GameResource flamePower))
                    {
                        FireObject(processObjectInfo, flamePower.Value);
                    }
                }
                
                
                // The view is rebuilt only when no flame exists or the band's prototype differs,
                // so a growing fire inside the same band keeps its GameObject and sound.
                if (oldFlame==null ||oldFlame.GetName()!=option.Prototype.GetName())
                {
                    // oldFlame was captured before the callback, so the callback replaces the
                    // instance seen at decision time.
                    Dispatcher.Invoke(() =>
                    {
                        if (oldFlame != null)
                        {
                            SFX.StopPlaying(oldFlame);
                            UnityEngine.Object.Destroy(oldFlame);    
                        }
                        var flame = UnityEngine.Object.Instantiate(option.Prototype, objectInfo.View.Transform);
                        // Copying the prototype name is what lets the name comparison above
                        // recognise an unchanged band on later ticks.
                        flame.name = option.Prototype.name;
                        if (flame.TryGetComponent(out ProcedureSpriteAnimator animator))
                        {
                            // A new flame starts at the universe's current time scale, or 1
                            // without a universe, matching what NewUniverseTimeScale applied to
                            // existing flames.
                            animator.TimeScale = Deps.Universe.Apply((instance) => instance.TimeScale, 1f);
                        }
                        option.EffectSound.Play(new DmPlayRequest()
                        {
                                Context = flame,
                                Loop = true,
                                Effect3d = true
                            }
                        );
                        var size=objectInfo.Type.Sprite.rect.size;
                        // The flame sits at the sprite's horizontal centre and one sprite height
                        // down, both with a small random pixel jitter; a 32x16 sprite gives
                        // roughly (16, -16) before PixelToRelative converts it.
                        flame.transform.localPosition = new Vector3(size.x/2+GameRandom.Default.Range(-2,2), -size.y+GameRandom.Default.Range(0,6)).PixelToRelative();
                        flame.transform.SnapToPixel();
                        
                        Deps.AchievementManager.OnExists(instance=>instance.Achieve(option.AchievementId));
                        
                        // The mapping is written only after instantiation, inside the dispatched
                        // callback.
                        flames[objectInfo.Uid] = flame;
                    });    
                }
            }
       
            return option;
        }
        private void DestroyFlame(GameSpaceStation.StationObjectInfo objectInfo)
        {
            if (flames.TryGetValue(objectInfo.Uid, out GameObject oldFlame))
            {
                Dispatcher.Invoke(() =>
                {
                    SFX.StopPlaying(oldFlame);
                    UnityEngine.Object.Destroy(oldFlame);
                    flames.Remove(objectInfo.Uid);
                });
            }
        }
        /// <summary>
        /// Burns an object down at most once and tries to leave a trash object in its place.
        /// </summary>
        private void DestroyFireObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Strength loss, maximum size and chained spreading can all reach this method, so the
            // burned tag keeps it to one run per object.
            if (objectInfo.HasTag("burned")) 
            {
                return;
            }
            
            // Footprint, position and place kind are captured before EndDestroy so trash placement
            // uses the original object's layout.
            var objectInfoViewGrid = objectInfo.Type.ViewGrid;
            var objectInfoPosition = objectInfo.ViewPosition; 
            var objectInfoPlaceKind = objectInfo.ViewPlaceKind;
            
            objectInfo.AddTag("burned");
            
            Dispatcher.Invoke(() =>
            {
                objectInfo.EndDestroy(true);
            });
            DestroyFlame(objectInfo);
            // Picks the first trash option whose object fits the burned object's place kind and
            // whose half-open column and row ranges contain its grid size.
            var trashOption = trashOptions
                .Where(option => option.TrashObject != null)
                .Where(option => option.TrashObject.PlaceKinds.Contains(objectInfoPlaceKind))
                .FirstOrDefault(option =>
                    objectInfoViewGrid.columns >= option.ObjectColumns.min &&
                    objectInfoViewGrid.columns < option.ObjectColumns.max &&
                    objectInfoViewGrid.rows >= option.ObjectRows.min &&
                    objectInfoViewGrid.rows < option.ObjectRows.max);
            if (trashOption != null)
            {
                // Integer division centres the trash horizontally, and the row offset lines up its
                // last row with the object's: an object 4x3 at (10,5) with 2x1 trash gives (11,7).
                int x = objectInfoPosition.x + (objectInfoViewGrid.columns - trashOption.TrashObject.ViewGrid.columns) / 2;
                int y = objectInfoPosition.y + (objectInfoViewGrid.rows - trashOption.TrashObject.ViewGrid.rows);
                // Apply runs the placement on the dispatcher and returns its result; a null result
                // means no trash is placed.
                var newObject = Dispatcher.Apply(() => objectInfo.Block.AddObject(trashOption.TrashObject, new Vector2Int(x, y)));
                if (newObject != null)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        newObject.EndBuild();
                        newObject.RequireDestroy(true, true);
                    });
                }

            }
        }
    }
}
