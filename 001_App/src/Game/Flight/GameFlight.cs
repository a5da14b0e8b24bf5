/*
 * Holds one flight's settings, timers and state. A flight is either created fresh with a new Guid
 * as its Uid or rebuilt from GameFlightData, and ToData writes the same fields back so the two
 * form a round trip. State moves through Departure, Landing, SkipToday, Accept and Reject. Accept
 * and Reject also run the flight's configured action and notify the trigger manager, but only on a
 * real change of state. A set of named locks tracks whether flushing is held, and two rich-text
 * builders render the flight for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using Newtonsoft.Json;
using App.DataTypes.Story;
using Common.Types;
using App.Game.Act;
using App.Game.Inventory;
using App.Game.Trigger;
using UnityEngine;
using App.DataTypes.Flight;
using App.DB.Data;
using App.DB.Support;
using Common.DI;
using Common.UX;

namespace App.Game.Flight
{
    [Serializable]
    public partial class GameFlight: ILoadableData<GameFlightData>, IToRichText
    {
        public string Uid { get; private set; }
        public GameFlightKind Kind { get; private set; }

        public GameFlightState State { get; private set; }
        
        
        /// <summary>
        /// Derived from Personas on every read, so it is left out of JSON. It sums each persona's
        /// MinCount: personas with MinCount 2 and 3 give 5, and a null or empty Personas gives 0.
        /// </summary>
        [JsonIgnore]
        public int PersonaCount {
            get {
                var count = 0;
                if (Personas != null) {
                    foreach (var persona in Personas) {
                        count += persona.MinCount;
                    }
                }

                return count;
            }
        }

        public GameAction RejectAction;

        public GameAction AcceptAction;
        
        public GameFlightRadioSignal RequestRadioSignal;
        
        public int FlightTime = 60;
        
        public int AvailableDuration = 600;
        
        public FlightSpawnerSpec Spawner = null;
        
        public int FlightDays = 1;
        
        
        public string SpaceShip;
        
        public int MaxWeight = 1000;
        
        public GameFlightPersona[] Personas = Array.Empty<GameFlightPersona>();
        
        public GameResources Cost = new();
        
        public StoryPlanet From = null;

        public bool Silent = false;

        public GameInventory Inventory = null;

        public int FlyingTime => flyingTime;
        
        public int AvailableTime => availableTime;

        public int DepartingTime => departingTime;

        public int FlyingDay => flyingDay;

        
        /// <summary>
        /// Runtime counters restored by the data constructor and written back by ToData; outside
        /// code reads them only through the matching read-only properties.
        /// </summary>
        private int flyingTime = 0;
        private int flyingDay = 0;
        private int availableTime = 0;
        private int departingTime = 0;
        private GameDate lastArrivedDate = GameDate.Empty;
        
        private readonly Inject<GameUniverse> universe;

        public GameFlight()
        {
            Uid = Guid.NewGuid().ToString();
        }
        
        /// <summary>
        /// A null Personas in the data becomes an empty array here, so later code can enumerate it
        /// safely. Inventory is only built, through LoadData, when the data carries one, and
        /// otherwise stays null. Cost and both actions are assigned straight from the data.
        /// </summary>
        public GameFlight(GameFlightData data)
        {
            Uid = data.Uid;
            Kind = data.Kind;
            Spawner = data.Spawner;
            departingTime = data.DepartingTime;
            availableTime = data.AvailableTime;
            flyingTime = data.FlyingTime;
            flyingDay = data.FlyingDay;
            MaxWeight = data.MaxWeight;
            Silent = data.Silent;
            AvailableDuration = data.AvailableDuration;
            FlightDays = data.FlightDays;
            FlightTime = data.FlightTime;
            From = data.From;
            SpaceShip = data.SpaceShip;
            State = data.State;
            RequestRadioSignal = data.RequestRadioSignal;
            Personas = data.Personas?.Select(personaData => new GameFlightPersona(personaData)).ToArray() ?? Array.Empty<GameFlightPersona>();
            if (data.Inventory != null) {
                Inventory = new GameInventory();
                Inventory.LoadData(data.Inventory);
            }
            
            Cost = data.Cost;
            RejectAction = data.RejectAction;
            AcceptAction = data.AcceptAction;
        }
		
        /// <summary>
        /// Created lazily by the first LockFlushing call; while it is null, no lock has ever been
        /// taken.
        /// </summary>
        private ISet<string> flushLocks = null;

        /// <summary>
        /// Lock names form a set, so taking the same name twice still needs only one UnlockFlushing
        /// call with that name to release it.
        /// </summary>
        public void LockFlushing(string lockName)
        {
            flushLocks ??= new HashSet<string>();
            
            flushLocks.Add(lockName);
        }
        
        /// <summary>
        /// Removing a name that was never locked, or unlocking before any lock exists, does
        /// nothing.
        /// </summary>
        public void UnlockFlushing(string lockName)
        {
            if (flushLocks == null)
            {
                return;
            }
            flushLocks.Remove(lockName);
        }

        /// <summary>
        /// True while at least one named lock remains; for example, after locking "a" and "b" and
        /// unlocking "a", flushing is still locked.
        /// </summary>
        public bool IsFlushingLocked()
        {
            if (flushLocks == null)
            {
                return false;
            }
            return flushLocks.Count > 0;
        }
        
        /// <summary>
        /// Two flights count as equal only if both Uid and State match, so the same flight compared
        /// before and after a state change is unequal.
        /// </summary>
        protected bool Equals(GameFlight other)
        {
            return Uid == other.Uid && State == other.State;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so a subclass instance never equals a plain
            // GameFlight.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((GameFlight)obj);
        }
        
        /// <summary>
        /// Compact form used when space is short. The origin line is added only when no passenger
        /// has a trait and there are at most three personas.
        /// </summary>
        public string ToShortRichText()
        {
            var builder = new RichTextBuilder();
            builder.AppendBolded(SpaceShip);
            builder.Append(" / ");
            builder.AppendColored(L18N.T("flight.state." + State.ToString().ToLower()).Bolded(), Color.cyan); 
            if (Personas != null)
            {
                // Traits are gathered across all personas, with nulls and duplicates removed, so a
                // trait shared by several personas is listed once.
                var traits = Personas.SelectMany(it => it.Traits).Where(it => it != null).Distinct().ToArray();
                var passengers = string.Join(", ", Personas.Select(persona =>
                {
                    return persona.Races.Links("  ", before: "") 
                           + " " +  persona.CountFormatted;
                }));
                if (traits.Length == 0 && Personas.Length <= 3)
                {
                    // From takes priority over Spawner; when neither is set, an empty line is
                    // written in place of the origin.
                    if(From != null)
                    {
                        builder.AppendLine();
                        builder.Append(L18N.T("flight.from.label")).Append(": ").AppendBolded(From.Title);    
                    } 
                    else if (Spawner != null) 
                    {
                        builder.AppendLine();
                        builder.Append(L18N.T("flight.spaceline.label")).Append(": ").AppendBolded(Spawner.Title);    
                    } 
                    else {
                        builder.AppendLine();
                    }
                }
                builder.AppendLine();
                builder.Append(L18N.T("flight.passengers.label")).Append(": ").Append(passengers);
                if (traits.Length > 0)
                {
                    builder.AppendLine().Append(L18N.T("flight.passenger.traits.label")).Append(": ").Append(traits.Links("  ", before: ""));
                }
            }

            if (Inventory is { Count: > 0 })
            {
                builder.AppendLine();
                builder.Append(L18N.T("flight.cargo.label")).Append(": ").Append(Inventory.ToRichText(", "));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Full form: unlike the short form, it shows both the spaceline and the origin when both
        /// are set, plus the flight time.
        /// </summary>
        public string ToRichText()
        {
            var builder = new RichTextBuilder();
            builder.AppendBolded(SpaceShip);
            builder.Append(" / ");
            builder.AppendColored(L18N.T("flight.state." + State.ToString().ToLower()).Bolded(), Color.cyan); 
            builder.AppendLine();
            if (Spawner != null)
            {
                builder.AppendLine();
                builder.Append(L18N.T("flight.spaceline.label")).Append(": ").AppendBolded(Spawner.Title);
            }

            if (From != null)
            {
                builder.AppendLine();
                builder.Append(L18N.T("flight.from.label")).Append(": ").AppendBolded(From.Title);
            }

            // Only a positive FlightTime is shown; zero or negative values leave the line out.
            if (FlightTime > 0)
            {
                builder.AppendLine();
                builder.Append(L18N.T("flight.time.label")).Append(": ").AppendBolded(L18N.T("time.what.label", FlightTime));

            }
            if (Personas != null)
            {
                var passengers = string.Join(", ", Personas.Select(persona =>
                {
                    
                    return persona.Races.Links("  ", before: "") 
                           + " " +  persona.CountFormatted;
                }));
                builder.AppendLine();
                builder.Append(L18N.T("flight.passengers.label")).Append(": ").Append(passengers);
                
                var traits = Personas.SelectMany(it => it.Traits).Where(it => it != null).Distinct().ToArray();
                if (traits.Length > 0)
                {
                    builder.AppendLine().Append(L18N.T("flight.passenger.traits.label")).Append(": ").Append(traits.Links("  ", before: ""));
                }
            }
            // Cargo appears only when an inventory exists and holds at least one entry.
            if (Inventory is { Count: > 0 })
            {
                builder.AppendLine();
                builder.Append(L18N.T("flight.cargo.label")).Append(": ").Append(Inventory.ToRichText(", "));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Passes the remaining time straight to Tick.
        /// </summary>
        public void Sleep(int timeLeft)
        {
            Tick(timeLeft);
        }


        public void Departure()
        {
            State = GameFlightState.DEPARTING;
        }


        public void Landing()
        {
            State = GameFlightState.LANDING;
        }
        
        
        /// <summary>
        /// Only a flight that is PLANNED, IDLE or FLYING can be skipped. It gains one FlightDays
        /// and becomes SKIPPED, so a second call on the same flight adds no further day.
        /// </summary>
        public void SkipToday()
        {
            if (State == GameFlightState.PLANNED || State == GameFlightState.IDLE || State == GameFlightState.FLYING)
            {
                FlightDays++;
                State = GameFlightState.SKIPPED;
            }
        }

        /// <summary>
        /// A null Personas stays null in the data; the data constructor turns it back into an empty
        /// array.
        /// </summary>
        public GameFlightData ToData()
        {
            return new GameFlightData
            {
                Uid = Uid,
                Kind = Kind,
                RequestRadioSignal = RequestRadioSignal,
                
                FlightTime = FlightTime,
                
                From = From,
                State = State,
                Spawner = Spawner,
                
                DepartingTime = departingTime,
                AvailableDuration = AvailableDuration,
                AvailableTime = AvailableTime,
                FlyingTime = FlyingTime,
                FlyingDay = flyingDay,
                FlightDays = FlightDays,
                
                Personas = Personas?.Select(persona => persona.ToData()).ToArray() ?? null,
                
                
                MaxWeight = MaxWeight,
                SpaceShip = SpaceShip,
                
                Inventory = Inventory?.ToData(),

                Cost = Cost,
                
                RejectAction = RejectAction,
                AcceptAction = AcceptAction,
                Silent = Silent
            };
        }

        /// <summary>
        /// The guard means repeated calls run AcceptAction and the trigger callback only once per
        /// change into FLYING. A CANCELED flight can still be accepted.
        /// </summary>
        public void Accept()
        {
            if (State != GameFlightState.FLYING)
            {
                State = GameFlightState.FLYING;
                // The action is run with a null argument.
                AcceptAction?.DoAction(null);
                // AcceptFlight is called through TriggerManager.OnExists, which takes a callback
                // for the trigger manager instance.
                Deps.TriggerManager.OnExists(instance => { instance.AcceptFlight(this); });
            }
        }

        /// <summary>
        /// Mirrors Accept: the action and the trigger notification run only when the state actually
        /// changes to CANCELED. Because of this guard, rejecting a flight that is already FLYING
        /// still works.
        /// </summary>
        public void Reject()
        {
            if (State != GameFlightState.CANCELED)
            {
                State = GameFlightState.CANCELED;
                RejectAction?.DoAction(null);
                Deps.TriggerManager.OnExists(instance => { instance.RejectFlight(this); });
            }
        }
    }
}
