/*
 * Provides developer cheats for the running game. When Constants.CHEATS_ENABLED is false, Start
 * destroys the debug console object and registers nothing, and Update returns before reading any
 * keys. Otherwise Start registers typed commands with DebugLogConsole, and Update maps Ctrl-held
 * hotkeys, plus bare F5 and F6 for debug save and load, onto the same helper methods. Commands
 * reach game state in two ways: through the injected fields, resolved with .Get when a command
 * runs, and through the static Deps lookups. Several resource commands take their target from
 * SelectableHolder.InspectedSelectedObject, so one command can change the protagonist, a station
 * object or a persona, depending on what is selected when it runs.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Flight;
using App.DataTypes.Incident;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.DB.Support;
using App.Game;
using App.Game.Flight;
using App.Game.Incident;
using App.Game.Inventory;
using App.Game.Tech;
using App.Game.Violation;
using App.Systems;
using App.View;
using App.View.UX;
using Common;
using Common.DI;
using Common.Ext;
using Common.UX;
using Common.View;
using DataTypes.Story;
using IngameDebugConsole;
using Lean.Touch;
using UnityEngine;
using UnityEngine.EventSystems;

namespace App
{
    /// <summary>
    /// Unity component that owns every cheat command and hotkey. The scene assigns its serialized
    /// fields, and the commands read them at run time.
    /// </summary>
    public class DevTools : MonoBehaviour
    {
        /// <summary>
        /// Injected lookups are resolved through .Get only when a command runs, not in Start. Only
        /// migration is checked with Exists before it is used.
        /// </summary>
        Inject<GameUniverse> universe;

        Inject<GameProtagonist> protagonist;

        Inject<GameUniverseMigration> migration;

        Inject<Common.Log.Logger> logger;
        
        Inject<SaveManager> saveManager;

        /// <summary>
        /// Resource that ChangeMoney always adds to the protagonist, whatever is selected.
        /// </summary>
        [SerializeField] private StoryResource moneyResource = default;

        /// <summary>
        /// ChangeLike skips the increment when this field is left unassigned.
        /// </summary>
        [SerializeField] private StoryResource likeResource = default;

        /// <summary>
        /// Template that AddVisit clones with Instantiate, so changes made to the copy leave this
        /// asset untouched.
        /// </summary>
        [SerializeField] private StoryQuest defaultQuest = default;

        /// <summary>
        /// Root of the console UI. Start destroys it when cheats are off.
        /// </summary>
        [SerializeField] private Transform console = default;

        /// <summary>
        /// Pool that gen.trash draws one entry from for each piece of trash it adds.
        /// </summary>
        [SerializeField] private StoryStationObject[] trashStationObjects = { };

        /// <summary>
        /// Unity calls Start once before the first Update. Commands are registered only on the
        /// cheats-enabled path, so other builds get none.
        /// </summary>
        void Start()
        {
            // With cheats off the console is removed at once with DestroyImmediate. The null check
            // covers an unassigned field.
            if (!Constants.CHEATS_ENABLED)
            {
                if (console)
                    DestroyImmediate(console.gameObject);

                return;
            }

            // The graphics commands are registered first, then the game commands below.
            RegisterGFX();

            // Commands with no parameters pass a method group. Commands with parameters give
            // generic type arguments, so the console converts the entered text into those types
            // before calling the lambda.
            DebugLogConsole.AddCommand("next.day", "Next day", EndWorkingDay);
            DebugLogConsole.AddCommand("god", "God all", God);
            // res+ takes a resource name. The string overload of ChangeResource looks it up and
            // logs an error when nothing matches.
            DebugLogConsole.AddCommand<string, int>("res+", "Add res",
                (resource, count) => { ChangeResource(resource, count); });
            DebugLogConsole.AddCommand<int>("money+", "Add money", count => { ChangeMoney(count); });
            // dna+ and software+ look the resource up here and call the StoryResource overload
            // directly, so they skip the string overload's not-found log.
            DebugLogConsole.AddCommand<int>("dna+", "Add dna",
                count => { ChangeResource(universe.Get.StoryUniverse.GetResource("DNA"), count); });
            DebugLogConsole.AddCommand<int>("software+", "Add software",
                count => { ChangeResource(universe.Get.StoryUniverse.GetResource("Software"), count); });
            DebugLogConsole.AddCommand("tech.unlock.all", "Unlock all techs", UnlockAllTech);
            DebugLogConsole.AddCommand("tech.unlock", "Unlock current researching tech", UnlockTech);
            DebugLogConsole.AddCommand("ui.toggle", "Toogle visibility of UI", ToggleUI);
            DebugLogConsole.AddCommand<string>("incident", "Fire a new incident", spawner => { NewIncident(spawner); });
            DebugLogConsole.AddCommand<string>("flights", "Spawn new flights by name of spawner",
                spawner => { NewFlights(spawner); });
            DebugLogConsole.AddCommand<string>("break", "Break game element",
                element => { Deps.Universe.Get.BreakElement(element); });
            DebugLogConsole.AddCommand<string>("repair", "Repair game element",
                element => { Deps.Universe.Get.RepairElement(element); });
            DebugLogConsole.AddCommand("radar.done", "CETI - finish the cycle", () => { Deps.Radar.Get.FinishCurrentCycle(); });
            // AddCommandInstance binds a method by name on this instance. Using nameof keeps the
            // command in step if the method is renamed.
            DebugLogConsole.AddCommandInstance("visit.new", "New accepted visit by persona(s) to station (CTRL+F2)",
                nameof(AddAcceptedVisit), this);
            DebugLogConsole.AddCommandInstance("flight.new", "New accepted flight by persona(s) to station",
                nameof(AddAcceptedFlight), this);
            // inventory.add adds exactly one of the station object found by name.
            DebugLogConsole.AddCommand<string>("inventory.add", "Add object to inventory", name =>
            {
                var item = Deps.StoryUniverse.Get.GetStationObject(name);
                Deps.Inventory.Get.Add(item, 1);
            });
            DebugLogConsole.AddCommandInstance("visit.request", "New non-checked visit(s) - checking mode (CTRL+F4)",
                nameof(AddVisit), this);
            DebugLogConsole.AddCommandInstance("ui.toggle", "Hide/Show game UI (CTRL+U)", nameof(ToggleUI), this);
            // time.hour+ passes the hours and 0 as the second argument, then shows a message that
            // dismisses itself.
            DebugLogConsole.AddCommand<int>("time.hour+", "Shift now time", hours =>
            {
                Deps.Universe.Get.AddTimeForNow(hours, 0);
                FocusMessage.Create().WithText($"Change time: hour+ <b>{hours}</b>").AutoDone().Show();
            });
            DebugLogConsole.AddCommand<int>("date.day+", "Shift now date", days =>
            {
                Deps.Universe.Get.AddDaysForNow(days);
                FocusMessage.Create().WithText($"Change date: day+ <b>{days}</b>").AutoDone().Show();
            });
            DebugLogConsole.AddCommand<bool>("build.fast.mode", "Fast build mode (CTRL + ALT + B)",
                enabled => { BuildFastConstruction(enabled); });
            // radio.mute sets Mute and returns the value it assigned, so the console has a result
            // to show.
            DebugLogConsole.AddCommand<bool, bool>("radio.mute", "Radio mute (CTRL + M)",
                enabled => { return Deps.Radio.Get.Mute = enabled; });
            // build.done handles three states in turn: NEW objects run StartBuild then EndBuild,
            // BUILDING objects only need EndBuild, and NEW_DESTROY objects run StartDestroy then
            // EndDestroy. Each pass queries AllObjects again, so an object changed by an earlier
            // pass is matched by its new state in a later one.
            DebugLogConsole.AddCommand("build.done", "Done build all objects", () =>
            {
                Deps.SpaceStation.Get.AllObjects.Where(it => it.State == GameSpaceStation.StationObjectInfoState.NEW)
                    .ForEach(it =>
                    {
                        it.StartBuild();
                        it.EndBuild();
                    });

                Deps.SpaceStation.Get.AllObjects.Where(it => it.State == GameSpaceStation.StationObjectInfoState.BUILDING)
                    .ForEach(it => { it.EndBuild(); });

                Deps.SpaceStation.Get.AllObjects.Where(it => it.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY)
                    .ForEach(it =>
                    {
                        it.StartDestroy();
                        it.EndDestroy();
                    });
            });
            // inspect.done sets every required resource of each visit to its maximum and then
            // marks the visit inspected.
            DebugLogConsole.AddCommand("inspect.done", "Done inspection of all visitors", () =>
            {
                Deps.Universe.Get.Migration.Visits.ForEach(it =>
                {
                    it.Resources.Where(c => c.Type.Required).ForEach(c => { c.Set(it.Resources.GetMax(c.Type)); });
                    it.Inspected = true;
                });
            });
            // kick compares full names without regard to case and acts only on the first match.
            // ToOut runs before Dispose.
            DebugLogConsole.AddCommand<string>("kick", "Kick a visitor immediately", fullname =>
            {
                GamePersonaVisit visit =
                    Deps.Universe.Get.Migration.Visits.FirstOrDefault(it =>
                        it.FullName.Equals(fullname, StringComparison.OrdinalIgnoreCase));

                if (visit != null)
                {
                    Debug.Log($"Visitor with full name '{fullname}' was kicked from the station");
                    visit.ToOut();
                    visit.Dispose();
                }
                else
                {
                    Debug.LogWarning($"Visitor with full name '{fullname}' not found");
                }
            });
            // kick.by.race compares race names without regard to case and kicks only visitors
            // whose Character is null.
            DebugLogConsole.AddCommand<string>("kick.by.race", "Kick visitors by race", race =>
            {
                Deps.Universe.Get.Migration.Visits
                    .Where(it => it.Race.Name.Equals(race, StringComparison.OrdinalIgnoreCase)).ForEach(visit =>
                    {
                        if (visit.Character == null)
                        {
                            Debug.Log($"Visitor with full name '{visit.FullName}' was kicked from the station");
                            visit.ToOut();
                            visit.Dispose();
                        }
                    });
            });
            // kick.all kicks visits that have no Character and are also IsVisitor.
            DebugLogConsole.AddCommand("kick.all", "Kick all visitors",
                () =>
                {
                    Deps.Universe.Get.Migration.Visits.Where(it => it.Character == null)
                        .Where(it => it.IsVisitor)
                        .ForEach(visit =>
                        {
                            if (visit.Character == null)
                            {
                                Debug.Log($"Visitor with full name '{visit.FullName}' was kicked from the station");
                                visit.ToOut();
                                visit.Dispose();
                            }
                        });
                });
            // violator.add runs only while a GameViolatorManager exists. The trait is looked up by
            // name before spawning.
            DebugLogConsole.AddCommand<string>("violator.add", "Add violator with trait", trait =>
            {
                Deps.ViolatorManager.OnExists<GameViolatorManager>(instance =>
                    instance.SpawnViolatorWantedByNowVisits(PersonaTrait.ByName(trait)));
            });
            // object.battery+ fills Battery to its maximum on each station object that has it.
            // TryGet skips objects without it. The goods, spares and repair commands below follow
            // the same pattern with a different resource.
            DebugLogConsole.AddCommand("object.battery+", "Add battery for all objects", () =>
            {
                var resource = StoryResource.Battery;

                Deps.SpaceStation.OnExists<GameSpaceStation>(instance =>
                {
                    foreach (var station in instance.AllObjects)
                    {
                        if (station.Resources.TryGet(resource, out GameResource res))
                        {
                            res.Set(station.Resources.GetMax(resource));
                        }
                    }
                });
            });
            // trait.add acts only on an inspected persona. It returns false when nothing suitable
            // is selected or the trait name is unknown, and true after adding the trait.
            DebugLogConsole.AddCommand<string, bool>("trait.add", "Add trait to persona", trait =>
            {
                if (SelectableHolder.InspectedSelectedObject is GamePersonaVisit persona)
                {
                    var personaTrait = PersonaTrait.ByName(trait);

                    if (personaTrait == null)
                    {
                        return false;
                    }

                    persona.Nature.AddTrait(personaTrait, persona);
                    return true;
                }

                return false;
            });
            // trait.remove returns true only when the selected persona had the trait and it was
            // removed. An unknown name, an absent trait or no persona all give false.
            DebugLogConsole.AddCommand<string, bool>("trait.remove", "Remove trait of persona", trait =>
            {
                if (SelectableHolder.InspectedSelectedObject is GamePersonaVisit persona)
                {
                    var personaTrait = PersonaTrait.ByName(trait);

                    if (personaTrait == null)
                    {
                        return false;
                    }

                    if (persona.Nature.HasTrait(personaTrait))
                    {
                        persona.Nature.RemoveTrait(personaTrait, persona);
                        return true;
                    }
                }

                return false;
            });
            // Same loop as object.battery+, applied to Goods.
            DebugLogConsole.AddCommand("object.goods+", "Add goods for all objects", () =>
            {
                var resource = StoryResource.Goods;

                Deps.SpaceStation.OnExists<GameSpaceStation>(instance =>
                {
                    foreach (var station in instance.AllObjects)
                    {
                        if (station.Resources.TryGet(resource, out GameResource res))
                        {
                            res.Set(station.Resources.GetMax(resource));
                        }
                    }
                });
            });
            // Same loop as object.battery+, applied to Spares.
            DebugLogConsole.AddCommand("object.spares+", "Add spares for all objects", () =>
            {
                var resource = StoryResource.Spares;

                Deps.SpaceStation.OnExists<GameSpaceStation>(instance =>
                {
                    foreach (var station in instance.AllObjects)
                    {
                        if (station.Resources.TryGet(resource, out GameResource res))
                        {
                            res.Set(station.Resources.GetMax(resource));
                        }
                    }
                });
            });
            // Repairing means setting Strength to its maximum on each object that has it.
            DebugLogConsole.AddCommand("object.repair.all", "Repair all objects", () =>
            {
                var resource = StoryResource.Strength;

                Deps.SpaceStation.OnExists<GameSpaceStation>(instance =>
                {
                    foreach (var station in instance.AllObjects)
                    {
                        if (station.Resources.TryGet(resource, out GameResource res))
                        {
                            res.Set(station.Resources.GetMax(resource));
                        }
                    }
                });
            });
            // GetOrDefault with ?. makes the result null when no storyteller exists. Otherwise it
            // returns what TellAboutOther gives for the MORNING show time.
            DebugLogConsole.AddCommand<bool?>("tell.about.other", "Tell about other incidents",
                () => { return Deps.Storyteller.GetOrDefault?.TellAboutOther(GameIncidentShowTime.MORNING); });
            // tell.via passes the class name unchanged and, like tell.about.other, returns null
            // when there is no storyteller.
            DebugLogConsole.AddCommand<string, bool?>("tell.via", "Tell about via maker of incidents",
                className => { return Deps.Storyteller.GetOrDefault?.TellViaMaker(className); });
            // gen.trash skips ROOT and GATEWAY blocks. Each other block gets trash with
            // probability 0.67.
            DebugLogConsole.AddCommand("gen.trash", "Generate trash on station", () =>
            {
                foreach (var t in Deps.SpaceStation.Get.AllBlocks)
                {
                    if (t.Type.Kind != StoryStationBlockKind.ROOT &&
                        t.Type.Kind != StoryStationBlockKind.GATEWAY &&
                        GameRandom.Default.IsTrue(0.67f))
                    {
                        // The loop counts down from a random count and adds nothing when Range
                        // returns 0.
                        for (var z = GameRandom.Default.Range(0, 10); z > 0; z--)
                        {
                            // Each piece of trash gets EndBuild right after it is added, so it
                            // skips the building phase. RequireDestroy(true) then flags it for
                            // removal.
                            var obj = t.AddFreeObjectToHall(GameRandom.Default.OneOfEnumerable(trashStationObjects));
                            obj.EndBuild();
                            obj.RequireDestroy(true);
                        }
                    }
                }
            });
            // gen.fire takes one random object placed in a block that has a normal state and runs
            // its Burn action. When no object qualifies, FirstOrDefault gives null and the ?. does
            // nothing.
            DebugLogConsole.AddCommand("gen.fire", "Generate fire on station", () =>
            {
                Deps.SpaceStation.Get.AllObjects
                    .Where(it => it.PlaceWhere == GameStationPlaceWhere.BLOCK)
                    .Where(it => it.HasNormalState)
                    .Randomized()
                    .FirstOrDefault()?
                    .DoAction("Burn");
            });
        }

        /// <summary>
        /// Unlocks only the tech currently being researched. When none is being researched, the ?.
        /// does nothing.
        /// </summary>
        private void UnlockTech()
        {
            universe.Get.ResearchingTech?.Unlock();
        }

        /// <summary>
        /// Unlocks each locked tech, passing false. Techs that are already unlocked are skipped, so
        /// Unlock is never called on them.
        /// </summary>
        private void UnlockAllTech()
        {
            universe.Get.Tech.Each(tech =>
            {
                if (!tech.IsUnlocked)
                {
                    tech.Unlock(false);
                }
            });
        }

        /// <summary>
        /// God mode unlocks all techs, adds money and fixed amounts of several resources, then
        /// fills the inventory with 999 of every shop product. The string-based resource changes go
        /// through the selection-aware overload, so with a station object or persona inspected they
        /// land on that target, or are logged as errors if it lacks them. ChangeMoney always
        /// targets the protagonist.
        /// </summary>
        private void God()
        {
            HUDTextView.Debug("GOD MODE!");

            UnlockAllTech();
            ChangeMoney(100000);
            ChangeResource("Software", 10000);
            ChangeResource("DNA", 10000);
            ChangeResource("Report", 1000);
            ChangeResource("Intelligence", 100);
            ChangeResource("Friendliness", 100);
            ChangeResource("Usefulness", 100);

            // The inventory fill is deferred by half a second with GM.AfterSeconds. It runs after
            // the other changes and after God returns.
            GM.AfterSeconds(0.5f, () =>
            {
                foreach (GameInventoryShopProduct product in Deps.InventoryShop.Get)
                {
                    Deps.Inventory.Get.Add(product.Item, 999);
                }
            });
        }

        /// <summary>
        /// Unity calls Update every frame. With Ctrl held, the hotkeys below fire once per press
        /// through GetKeyDown. Without Ctrl, F5 and F6 use GetKey, which is true on every frame the
        /// key stays down.
        /// </summary>
        void Update()
        {
            if (!Constants.CHEATS_ENABLED)
                return;
 
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // Ctrl+F1 adds one accepted visit. "any" passes the race check with a null race.
                if (Input.GetKeyDown(KeyCode.F1))
                {
                    AddAcceptedVisit("any");
                }

                if (Input.GetKeyDown(KeyCode.F2))
                {
                    AddVisit("any");
                }

                if (Input.GetKeyDown(KeyCode.F3))
                {
                    // Ctrl+F3 adds five accepted visits. Ctrl+F4 calls AddVisit with a count of
                    // three.
                    AddAcceptedVisit("any", 5);
                }

                if (Input.GetKeyDown(KeyCode.F4))
                {
                    AddVisit("any", 3);
                }
                
                if (Input.GetKeyDown(KeyCode.F5))
                {
                    // Ctrl+F5 opens the DevRunAction window by template.
                    Windows.ShowByTemplate("DevRunAction", null);
                }
                
                if (Input.GetKeyDown(KeyCode.F8))
                {
                    // Ctrl+F8 reloads the incident spawner specs, removing them and then loading
                    // them again. RunSafe turns any exception into a red focus message instead of
                    // letting it propagate out of Update.
                    Execution.RunSafe(() =>
                            {
                                Deps.ContentStore.Get.RemoveContents<IncidentSpawnerSpec>();
                                Deps.ContentStore.Get.LoadContents<IncidentSpawnerSpec>();
                                FocusMessage.Create().WithText("Reload Game Content".Colored(Color.magenta)).AutoDone().Show();
                            },
                            exception =>
                            {
                                FocusMessage.Create().WithText(exception.Message.Colored(Color.red)).AutoDone().Show();
                            });
                }

                if (Input.GetKeyDown(KeyCode.F12))
                {
                    EndWorkingDay();
                }

                if (Input.GetKeyDown(KeyCode.G))
                {
                    God();
                }

                // PageUp adds 2 to the time scale, for example from 1 to 3, then from 3 to 5.
                if (Input.GetKeyDown(KeyCode.PageUp))
                {
                    Time.timeScale += 2f;

                    HUDTextView.Debug($"+200% time scale -> {Time.timeScale * 200f}%");
                }

                // PageDown subtracts 1 and clamps at 0. From 0.5 the scale drops to -0.5 and is
                // set to 0, with no message on that path. From 3 it drops to 2, and the message
                // shows 200%.
                if (Input.GetKeyDown(KeyCode.PageDown))
                {
                    Time.timeScale--;

                    if (Time.timeScale < 0)
                    {
                        Time.timeScale = 0;
                    }
                    else
                    {
                        HUDTextView.Debug($"-100% time scale -> {Time.timeScale * 100f}%");
                    }
                }

                if (Input.GetKeyDown(KeyCode.U))
                {
                    ToggleUI();
                }

                // Ctrl+P toggles pause. A scale below 0.01 counts as paused and becomes 1. Any
                // other value, including a fast scale such as 5, becomes 0.
                if (Input.GetKeyDown(KeyCode.P))
                {
                    Time.timeScale = Time.timeScale < 0.01f ? 1 : 0;
                }

                // Ctrl+Alt+B toggles fast construction. Ctrl+B without Alt does nothing.
                if (Input.GetKeyDown(KeyCode.B) && (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)))
                {
                    BuildFastConstructionToggle();
                }

                // Ctrl+M flips the radio mute and shows the new state.
                if (Input.GetKeyDown(KeyCode.M))
                {
                    Deps.Radio.Get.Mute = !Deps.Radio.Get.Mute;
                    HUDTextView.Debug($"Radio mute = {Deps.Radio.Get.Mute}");
                }
            }
            else
            {
                // F5 without Ctrl writes the debug save when a SaveManager exists. Because it uses
                // GetKey, this repeats on every frame the key is held.
                if (Input.GetKey(KeyCode.F5))
                {
                    Deps.SaveManager.OnExists<SaveManager>(instance =>
                    {
                        instance.DebugSave();
                        HUDTextView.Debug("Game Debug Saved.");
                    });
                }

                // F6 without Ctrl runs the debug load when a SaveManager exists. Like F5, it is
                // checked with GetKey.
                if (Input.GetKey(KeyCode.F6))
                {
                    Deps.SaveManager.OnExists<SaveManager>(instance =>
                    {
                        // Without a debug save the scenes stay: the running game and its slot go on.
                        if (!instance.HasDebugSave)
                        {
                            Debug.LogWarning("Debug load skipped: no debug save");
                            return;
                        }

                        // The "Launch" handler is registered before the Game scene is requested,
                        // so it is already waiting when that trigger fires; Once means the debug
                        // load runs a single time. The Menu forgets the game's slot: the load
                        // gives it back.
                        var saveGame = instance.CurrentSaveGame;
                        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");

                        // The handler ignores the trigger's arguments and passes the captured
                        // saveGame into DebugLoad.
                        GameUniverse.Triggers.Once("Launch",
                            (s, argument) => { instance.DebugLoad(saveGame); });

                        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
                    });
                }
            }
        }

        /// <summary>
        /// Registers console commands for the PixelPerfectCamera. Each command finds the camera
        /// with FindObjectOfType when it runs, so it acts on whichever camera is in the scene at
        /// that time.
        /// </summary>
        private void RegisterGFX()
        {
            DebugLogConsole.AddCommand("gfx.pixel_ration", "Print pixel ration of camera", () =>
            {
                logger.Get.Info("Pixel ration = {0}",
                    FindObjectOfType<UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera>().pixelRatio);
            });
            DebugLogConsole.AddCommand("gfx.ref_resolution", "Print ref resolution of camera", () =>
            {
                var camera = FindObjectOfType<UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera>();

                logger.Get.Info("Ref resolution = ({0}, {1})", camera.refResolutionX, camera.refResolutionY);
            });
            // This command has the same name as the printing command but takes two ints, and sets
            // the reference resolution to x by y.
            DebugLogConsole.AddCommand<int, int>("gfx.ref_resolution", "Change ref resolution of camera", (x, y) =>
            {
                var camera = FindObjectOfType<UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera>();

                camera.refResolutionX = x;
                camera.refResolutionY = y;
            });
        }

        /// <summary>
        /// Sets FastConstruction only when a GameStationBuildController is registered. Otherwise it
        /// does nothing and shows no message.
        /// </summary>
        public void BuildFastConstruction(bool enabled)
        {
            if (Dependency.TryGet(out GameStationBuildController controller))
            {
                controller.FastConstruction = enabled;
                HUDTextView.Debug("Building fast mode = {0}", enabled ? "ON" : "OFF");
            }
        }

        /// <summary>
        /// Reads the current flag and passes its inverse, so the message from BuildFastConstruction
        /// shows the new state.
        /// </summary>
        public void BuildFastConstructionToggle()
        {
            if (Dependency.TryGet(out GameStationBuildController controller))
            {
                BuildFastConstruction(!controller.FastConstruction);
            }
        }
        
        /// <summary>
        /// Ending the working day means switching the universe to HOME mode.
        /// </summary>
        public void EndWorkingDay()
        {
            HUDTextView.Debug("End working day");
            universe.Get.ToMode(GameUniverseMode.HOME);
        }

        /// <summary>
        /// A count of 1 goes through EndWorkingDay. Otherwise NewDay runs count - 1 times before
        /// the switch to HOME: a count of 3 gives two NewDay calls, and a count of 0 or less skips
        /// the loop and only switches mode.
        /// </summary>
        public void EndTwoWorkingDays(int count)
        {
            if (count == 1)
            {
                EndWorkingDay();
                return;
            }

            HUDTextView.Debug("End {0} working day(s)", count);

            for (var index = 0; index < count - 1; index++)
            {
                universe.Get.NewDay();
            }

            universe.Get.ToMode(GameUniverseMode.HOME);
        }

        /// <summary>
        /// Switches the universe to CHECKING mode and shows a popup at the cursor that slides up
        /// and destroys itself.
        /// </summary>
        public void StartWork()
        {
            HUDTextView.Create("DevTool").WithText("Start working day").SlideUp(2F).AutoDestroy(1.75f)
                .ShowAtCursor();
            universe.Get.ToMode(GameUniverseMode.CHECKING);
        }

        /// <summary>
        /// The HUD shows the amount with an explicit plus sign when it is positive: 50 shows as
        /// +50, -50 as -50, and 0 as 0.
        /// </summary>
        public void ChangeMoney(int money = 100)
        {
            HUDTextView.Debug("Change Money: {0}", money > 0 ? $"+{money}" : $"{money}");
            protagonist.Get.Resources.Inc(moneyResource, money);
        }

        public void ChangeLike(int value = 1)
        {
            HUDTextView.Debug("Change likes: {0}", value > 0 ? $"+{value}" : $"{value}");

            if (likeResource != null)
            {
                protagonist.Get.Resources.Inc(likeResource, value);
            }
        }

        /// <summary>
        /// Resolves the name through StoryUniverse. An unknown name is logged as an error and
        /// nothing changes.
        /// </summary>
        private void ChangeResource(string resource, int value = 1)
        {
            StoryResource found = Deps.StoryUniverse.Get.GetResource(resource);
            if (found == null)
            {
                Debug.LogError("Resource " + resource + " not found");
            }
            else
            {
                ChangeResource(found, value);
            }
        }

        /// <summary>
        /// The target defaults to the protagonist's resources and is replaced by those of an
        /// inspected station object or persona. The change is applied only when the target Has the
        /// resource; otherwise an error is logged.
        /// </summary>
        private void ChangeResource(StoryResource resource, int value = 1)
        {
            var resources = protagonist.Get.Resources;

            var selected = SelectableHolder.InspectedSelectedObject;

            if (selected is GameSpaceStation.StationObjectInfo stationObject)
            {
                resources = stationObject.Resources;
            }
            else if (selected is GamePersonaVisit persona)
            {
                resources = persona.Resources;
            }

            if (resources.Has(resource))
            {
                HUDTextView.Debug("Change {0}: {1}", resource.name,
                    value > 0 ? $"+{value}" : $"{value}");
                resources.Inc(resource, value);
            }
            else
            {
                Debug.LogError("Target doesn't has resource " + resource.Name);
            }
        }

        /// <summary>
        /// Races are matched by name without regard to case. An empty name or "any" leaves the race
        /// null. Any other name with no match logs an error and returns before the quest is cloned.
        /// </summary>
        public void AddVisit(string race = "", int count = 1)
        {
            AlienRace ar = universe.Get.AllRaces.FirstOrDefault(a => String.Equals(a.name, race,
                StringComparison.InvariantCultureIgnoreCase));
            if (ar == null && !string.IsNullOrEmpty(race) && race != "any")
            {
                Debug.LogError("Cannot find race: " + race + ", it's not opened or not exists");
                return;
            }

            // The clone has both view scenes switched off, and its race is written into every
            // visit request.
            var quest = Instantiate(defaultQuest);
            quest.ViewBusArriveScene = false;
            quest.ViewInsideStationScene = false;
            quest.VisitRequests.ForEach(request => { request.Race = ar; });

            HUDTextView.Debug("New visit: {0} count = {1}", race, count);
        }
        
        /// <summary>
        /// Creates a flight with the given number of visitors, 10 by default, adds it to the
        /// migration flow and then accepts it.
        /// </summary>
        public void AddAcceptedFlight(int visitorCount = 10)
        {
            GameFlight flight = Systems.GameVisitorController.CreateFlight(visitorCount);
            Deps.Universe.Get.MigrationFlow.AddFlight(flight);
            flight.Accept();
        }

        /// <summary>
        /// The visits are created only while migration exists. The HUD message at the end is shown
        /// either way, including after no visits were made.
        /// </summary>
        public void AddAcceptedVisit(string race = "", int count = 1)
        {
            if (migration.Exists)
            {
                AlienRace ar = universe.Get.AllRaces.FirstOrDefault(alienRace =>
                    String.Equals(alienRace.name, race, StringComparison.InvariantCultureIgnoreCase));
                if (ar == null && !string.IsNullOrEmpty(race) && race != "any")
                {
                    Debug.LogError("Cannot find race: " + race + ", it's not opened or not exists");
                    return;
                }

                // Each iteration builds its own queue item with its own dice roll for
                // InvalidLevel. A count of 5 gives five items and five rolls, and every visit each
                // item produces is started as accepted.
                for (var c = 0; c < count; c++)
                {
                    var item = new StoryVisitQueueItem(ar, 1)
                    {
                        InvalidLevel = GameUniverseMigrationFlow.PersonaInvalidLevelDice.Roll()
                    };

                    var visits = migration.Get.NewVisits(item);

                    foreach (GamePersonaVisit visit in visits)
                    {
                        migration.Get.StartAcceptedVisit(visit);
                    }
                }
            }

            HUDTextView.Debug("New accepted visit: {0} count = {1}, waiting lift ...", race, count);
        }

        /// <summary>
        /// Spawns through the static GameStoryteller.Get rather than the Deps lookup used by the
        /// tell commands.
        /// </summary>
        private void NewIncident(string spawner)
        {
            GameStoryteller.Get().SpawnIncident(spawner);
        }

        /// <summary>
        /// Finds the flight spawner spec by name, passing true as the second argument, and hands it
        /// to the migration flow.
        /// </summary>
        private void NewFlights(string spawner)
        {
            Deps.Universe.Get.MigrationFlow.NewFlights(
                Deps.ContentStore.Get.Find<FlightSpawnerSpec>(spawner, true));
        }

        /// <summary>
        /// GetComponentsInChildren includes the main camera itself as well as its children. Only
        /// cameras on the UI layer are flipped, so calling this twice restores the earlier state.
        /// </summary>
        public void ToggleUI()
        {
            Camera.main.GetComponentsInChildren<Camera>().ForEach(it =>
            {
                if (it.gameObject.layer == LayerMask.NameToLayer("UI"))
                {
                    it.enabled = !it.enabled;
                }
            });
        }
    }
}
