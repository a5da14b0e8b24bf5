/*
 * Defines data-driven game actions that are marked Serializable, with JSON-ignored members kept
 * out of loaded data; each action's fields choose what happens when DoAction is called. GameAction
 * is a composite. Once its optional Context condition holds, it runs every non-null sub-action in
 * a fixed order, then CustomAction, then the nested Actions, either at once or after Delay through
 * the universe's After. Each sub-action receives the same context object. Income and Outcome use
 * it as the target to pay or charge, and most of the others ignore it. Most sub-actions reach game
 * systems through Deps holders, usually inside OnExists callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.Game.Achievement;
using App.Game.Content;
using App.Game.Context;
using App.Game.Flight;
using App.Game.Incident;
using App.Systems;
using Common;
using Common.DI;
using Common.Unity.Ext;
using Newtonsoft.Json;
using UnityEngine;


namespace App.Game.Act
{
    [Serializable]
    public class GameAction : IGameAction
    {
        /// <summary>
        /// Zero or negative runs the sub-actions immediately; a positive value is handed to the
        /// universe's After.
        /// </summary>
        public int Delay = 0;
        /// <summary>
        /// Null means no condition. The condition is checked once, when DoAction is called, and is
        /// not re-evaluated when a delayed run fires.
        /// </summary>
        public GameContext Context;
        public GameActionGame Game;
        public GameActionAchievement Achievement;
        public GameActionData Data;
        public GameActionLocker Locker;
        public GameActionIncident Incident;
        public GameActionFlight Flight;
        public GameActionTask Task;
        public GameActionIncome Income;
        public GameActionOutcome Outcome;
        public GameActionElement Element;
        public GameActionTech Tech;
        public GameActionStationObject StationObject;
        public GameActionRadioSignal RadioSignal;
        public GameActionMovie Movie;
        public GameActionScreen Screen;
        public GameActionEmail Email;
        public GameActionVisit Visit;
        public GameActionVisitNature VisitNature;
        public GameActionTalk Talk;
        public GameActionTime Time;
        public GameActionOneOf OneOf;
        public List<GameAction> Actions;
        /// <summary>
        /// Set from code only; JsonIgnore keeps it out of loaded data.
        /// </summary>
        [JsonIgnore] public Action CustomAction;
        
        
        public void DoAction(object context = null)
        {
            try
            {
                if (Context != null && !Context.IsTrue()) return;
                // The two branches list the same calls in the same order, so any sub-action added
                // or reordered must be changed in both. Each call is wrapped in Execution.RunSafe
                // on its own.
                if (Delay <= 0)
                {
                    Execution.RunSafe(() => Game?.DoAction(context));
                    Execution.RunSafe(() => Time?.DoAction(context));
                    Execution.RunSafe(() => Element?.DoAction(context));
                    Execution.RunSafe(() => Achievement?.DoAction(context));
                    Execution.RunSafe(() => Data?.DoAction(context));
                    Execution.RunSafe(() => Locker?.DoAction(context));
                    Execution.RunSafe(() => Movie?.DoAction(context));
                    Execution.RunSafe(() => Screen?.DoAction(context));
                    Execution.RunSafe(() => Incident?.DoAction(context));
                    Execution.RunSafe(() => Flight?.DoAction(context));
                    Execution.RunSafe(() => Task?.DoAction(context));
                    Execution.RunSafe(() => Income?.DoAction(context));
                    Execution.RunSafe(() => Outcome?.DoAction(context));
                    Execution.RunSafe(() => Tech?.DoAction(context));
                    Execution.RunSafe(() => RadioSignal?.DoAction(context));
                    Execution.RunSafe(() => StationObject?.DoAction(context));
                    Execution.RunSafe(() => Email?.DoAction(context));
                    Execution.RunSafe(() => Visit?.DoAction(context));
                    Execution.RunSafe(() => VisitNature?.DoAction(context));
                    Execution.RunSafe(() => Talk?.DoAction(context));
                    Execution.RunSafe(() => OneOf?.DoAction(context));
                    Execution.RunSafe(() => CustomAction?.Invoke());
                    // Nested actions run last, in list order, each with the same context; null
                    // entries do nothing.
                    Actions?.ForEach(it => Execution.RunSafe(() => it?.DoAction(context)));
                }
                else
                {
                    // Runs the same sequence later. The context is captured by the closure and
                    // used as it is when the delay fires.
                    Deps.Universe.OnExists((GameUniverse instance) => instance.After(Delay, () =>
                    {
                        Execution.RunSafe(() => Game?.DoAction(context));
                        Execution.RunSafe(() => Time?.DoAction(context));
                        Execution.RunSafe(() => Element?.DoAction(context));
                        Execution.RunSafe(() => Achievement?.DoAction(context));
                        Execution.RunSafe(() => Data?.DoAction(context));
                        Execution.RunSafe(() => Locker?.DoAction(context));
                        Execution.RunSafe(() => Movie?.DoAction(context));
                        Execution.RunSafe(() => Screen?.DoAction(context));
                        Execution.RunSafe(() => Incident?.DoAction(context));
                        Execution.RunSafe(() => Flight?.DoAction(context));
                        Execution.RunSafe(() => Task?.DoAction(context));
                        Execution.RunSafe(() => Income?.DoAction(context));
                        Execution.RunSafe(() => Outcome?.DoAction(context));
                        Execution.RunSafe(() => Tech?.DoAction(context));
                        Execution.RunSafe(() => RadioSignal?.DoAction(context));
                        Execution.RunSafe(() => StationObject?.DoAction(context));
                        Execution.RunSafe(() => Email?.DoAction(context));
                        Execution.RunSafe(() => Visit?.DoAction(context));
                        Execution.RunSafe(() => VisitNature?.DoAction(context));
                        Execution.RunSafe(() => Talk?.DoAction(context));
                        Execution.RunSafe(() => OneOf?.DoAction(context));
                        Execution.RunSafe(() => CustomAction?.Invoke());
                        Actions?.ForEach(it => Execution.RunSafe(() => it?.DoAction(context)));
                    }));
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                Debug.LogException(e);
            }
        }
    }


    [Serializable]
    public class GameActionAchievement : IGameAction
    {
        public string Name;

        /// <summary>
        /// Passes Name unchanged to the achievement manager's Achieve.
        /// </summary>
        public void DoAction(object context = null)
        {
            Deps.AchievementManager.OnExists((AchievementManager instance) =>
            {
                instance.Achieve(Name);
            });
        }
    }


    [Serializable]
    public class GameActionElement : IGameAction
    {
        public string Open;
        public string Repair;
        public string Break;

        /// <summary>
        /// Applied in the order Open, Break, Repair, whatever the field order in data; null fields
        /// are skipped.
        /// </summary>
        public void DoAction(object context = null)
        {
            Deps.Universe.OnExists(instance =>
            {
                if (Open != null) instance.OpenElement(Open);
                if (Break != null) instance.BreakElement(Break);
                if (Repair != null) instance.RepairElement(Repair);
            });
        }
    }


    [Serializable]
    public class GameActionEmail : IGameAction
    {
        public DataTypes.Story.StoryCharacter FromCharacter;
        public string From;
        public string Subject;
        public string Content;
        public GameContent Message;
        public bool Important;
        public GameContext ImportantContext;

        /// <summary>
        /// The sender is chosen in this order: FromCharacter.EmailFrom if a character is set and
        /// that field is not "", then its Title if not "", otherwise From. When ImportantContext is
        /// present, its result replaces Important. Both are decided at call time, while CreatedAt
        /// is the universe's Now at the moment the callback runs.
        /// </summary>
        public void DoAction(object context = null)
        {
            var from = From;
            if (FromCharacter && FromCharacter.EmailFrom != "")
            {
                from = FromCharacter.EmailFrom;
            }
            else if (FromCharacter && FromCharacter.Title != "")
            {
                from = FromCharacter.Title;
            }
            var important = Important;
            if (ImportantContext != null)
            {
                important = ImportantContext.IsTrue();
            }
            Deps.Universe.OnExists(instance =>
            {
                instance.Emailbox.Receive(new GameEmail
                {
                    From = from, Content = Content, Subject = Subject, Message = Message,
                    Important = important, CreatedAt = instance.Now
                });
            });
        }
    }


    public class GameActionFlight : IGameAction
    {
        public string Name;
        public bool? RegisterDaily;
        public bool Accepted;

        /// <summary>
        /// Without a universe nothing happens. A missing spawner spec logs an error and stops.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (!Deps.Universe.Exists) return;
            var flightSpawner = Deps.ContentStore.Apply(store => store.Find<DataTypes.Flight.FlightSpawnerSpec>(Name));
            if (flightSpawner == null)
            {
                Debug.LogError("Failed to find flight spawner spec (" + Name + ")");
                return;
            }
            
            // When RegisterDaily is set, the spec is only registered as a daily flight (true) or
            // unregistered (false), and no flights are spawned by this call.
            if (RegisterDaily != null)
            {
                Deps.Universe.OnExists(it =>
                {
                    if (RegisterDaily == true)
                    {
                        it.Migration.RegisterDailyFlight(flightSpawner);
                    }

                    if (RegisterDaily == false)
                    {
                        it.Migration.UnregisterDailyFlight(flightSpawner);
                    }
                });
                return;
            }
            // Otherwise NewFlights spawns flights from the spec at once, and each one is accepted
            // when Accepted is set.
            foreach (var flight in Deps.Universe.Get.MigrationFlow.NewFlights(flightSpawner))
            {
                if (Accepted) flight.Accept();
            }
        }
    }
    
    
    [Serializable]
    public class GameActionGame : IGameAction
    {
        public bool ToggleUI;
        public bool? TickFrozen;
        public bool PresentStation;
        public bool Over;

        /// <summary>
        /// Over navigates to "game_over_fired" and skips every other flag. The remaining flags
        /// apply independently, and TickFrozen changes the universe only when it has a value.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (Over)
            {
                Navigator.Current.Navigate("game_over_fired");
                return;
            }
            if (ToggleUI) GameController.ToggleUI();
            if (TickFrozen != null)
            {
                Deps.Universe.OnExists(instance => instance.TickFrozen = TickFrozen.Value);
            }
            if (PresentStation)
            {
                GameController.PresentStation();
            }
        }
    }
    
    
    [Serializable]
    public class GameActionIncident : IGameAction
    {
        public string Name;
        public bool End;
        public bool Context;
        public bool CheckUse;

        /// <summary>
        /// Nothing happens without a storyteller. A Name that matches no spawner throws.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (!Deps.Storyteller.Exists) return;
            var storyteller = GameStoryteller.Get();
            if (Name != null)
            {
                var spawner = Deps.ContentStore.Get.Find<DataTypes.Incident.IncidentSpawnerSpec>(Name);
                if (spawner == null) throw new Exception("Cannot find incident spawner - " + Name);
                // Because && binds tighter than ||, this spawns when (Context is false and either
                // CheckUse is false or CanUseSpawner passes) or when CanSpawnIncident passes.
                // Example: Context false and CheckUse false spawns without any check; Context true
                // spawns only if CanSpawnIncident allows it.
                if (!this.Context && (!CheckUse || storyteller.CanUseSpawner(spawner)) || storyteller.CanSpawnIncident(spawner))
                {
                    storyteller.SpawnIncident(spawner);
                }
            }
            // Ends every STARTED incident, or only those whose spawner name equals Name ignoring
            // case. Spawning runs before ending, so with both End and Name set, an incident just
            // spawned with that name may be ended if it is already STARTED. The loop walks a copy
            // of Incidents, so EndIncident changing the collection does not disturb it.
            if (End)
            {
                foreach (var incident in storyteller.Incidents.ToArray())
                {
                    if (incident.State == GameIncidentState.STARTED)
                    {
                        if (Name == null || String.Equals(incident.Spawner.GetName(), Name, StringComparison.OrdinalIgnoreCase))
                        {
                            storyteller.EndIncident(incident);
                        }
                    }
                }
            }
        }
    }
    
    [Serializable]
    public class GameActionOutcome : IGameAction
    {
        public GameResources Resources;

        /// <summary>
        /// Without a context, the protagonist is charged. A visit or station object loses the
        /// resources directly, the protagonist pays through Spend, and any other context type is
        /// ignored.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (Resources == null) return;
            context ??= Deps.Protagonist.Apply((GameProtagonist it) => it);
            switch (context)
            {
                case GamePersonaVisit visit:
                    visit.Resources.Dec(Resources);
                    break;
                case GameProtagonist protagonist:
                    protagonist.Spend(Resources);
                    break;
                case GameSpaceStation.StationObjectInfo station:
                    station.Resources.Dec(Resources);
                    break;
            }
        }
    }
    
    [Serializable]
    public class GameActionIncome : IGameAction
    {
        public GameResources Resources;

        /// <summary>
        /// Mirrors the outcome action, but adds resources with Inc, or Earn for the protagonist,
        /// instead of taking them away.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (Resources == null) return;
            context ??= Deps.Protagonist.Apply((GameProtagonist it) => it);
            switch (context)
            {
                case GamePersonaVisit visit:
                    visit.Resources.Inc(Resources);
                    break;
                case GameProtagonist protagonist:
                    protagonist.Earn(Resources);
                    break;
                case GameSpaceStation.StationObjectInfo station:
                    station.Resources.Inc(Resources);
                    break;
            }
        }
    }

    [Serializable]
    public class GameActionLocker : IGameAction
    {
        public string Name;
        public string Message;
        public bool Unlock;

        /// <summary>
        /// A new GameUniverseLocker is built for Name on every call. Unlock releases it; otherwise
        /// it is locked with Message.
        /// </summary>
        public void DoAction(object context = null)
        {
            var locker = new GameUniverseLocker(Name, false);
            if (Unlock)
            {
                locker.Unlock();
            }
            else
            {
                locker.Lock(Message);
            }
        }
    }

    [Serializable]
    public class GameActionMovie : IGameAction
    {
        public string Name;
        public GameAction OnFinish;
        
        /// <summary>
        /// OnFinish gets the same context as the movie action once GM.Movie invokes its callback.
        /// </summary>
        public void DoAction(object context = null)
        {
            GM.Movie(Name, () =>
            {
                OnFinish?.DoAction(context);
            });
        }
    }
    
    
    [Serializable]
    public class GameActionOneOf : IGameAction
    {
        public List<GameAction> Actions;
        
        /// <summary>
        /// Picks one entry at random and runs it with the context. A null list, or a null pick,
        /// does nothing.
        /// </summary>
        public void DoAction(object context = null)
        {
            if (Actions == null) return;
            GameRandom.Default.OneOfEnumerable(Actions)?.DoAction(context);
        }
    }
}
