/*
 * Common base for incident behaviours. Each subclass wraps one GameIncident, reads typed values
 * from its Arguments dictionary through the Get helpers, and overrides only the lifecycle hooks
 * (Prepare, Begin, Tick, End, Cancel, Break, NewDay) and cost or reward modifiers it needs. The
 * virtual hooks here do nothing, and CanSpawn allows every spawner, so a subclass that overrides
 * nothing has no effect on the game. Subclasses write derived values back into incident.Arguments
 * (underscore-prefixed keys such as "_Debts") during Prepare so that Begin or the UI can read them
 * later.
 */
using System.Collections.Generic;
using System.Reflection;
using App.BehaviourX;
using App.DataTypes.Incident;
using App.DataTypes.Story.StationObject;
using Common;
using App.DataTypes.Story;
using Common.DI;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Impl {
    public abstract class AbstractIncidentImpl {

        /// <summary>
        /// Shared with subclasses, which both read its Arguments and write into them; every Get
        /// helper reads incident.Arguments without a null check, so only GetTitleInfoText works
        /// without an incident.
        /// </summary>
        protected readonly GameIncident incident;

        protected readonly Inject<Story> story;
        protected readonly Inject<GameUniverse> universe;

        protected AbstractIncidentImpl(GameIncident incident) {
            this.incident = incident;
        }

        /// <summary>
        /// Read from the GameIncidentInfo attribute on the concrete class; a subclass without that
        /// attribute makes this property throw, because GetCustomAttribute then returns null.
        /// </summary>
        public string Code => GetType().GetCustomAttribute<GameIncidentInfo>().Code;

        public virtual string GetTitleInfoText() {
            return incident?.Title;
        }
        
        protected bool Has(string argument) {
            return incident.Arguments.ContainsKey(argument);
        }
        
        /// <summary>
        /// Accepts float or double values, narrowing a double to float; any other type, an int
        /// included, yields def, so a stored 5 returns 0 with the default def.
        /// </summary>
        protected float GetFloat(string argument, float def = 0.0F) {
            if (incident.Arguments.TryGetValue(argument, out var objToFloat))
                return objToFloat switch {
                    float f => f,
                    double d => (float)d,
                    _ => def
                };
            return def;
        }

        /// <summary>
        /// Returns def both when the key is absent and when the stored value is not a string.
        /// </summary>
        protected string GetString(string argument, string def = null) {
            return incident.Arguments.TryGetValue(argument, out var objToString) ? objToString as string ?? def : def;
        }
        
        /// <summary>
        /// Only a real string[] is returned; any other stored type, or a missing key, gives def.
        /// </summary>
        protected string[] GetStrings(string argument, string[] def = null) {
            return incident.Arguments.TryGetValue(argument, out var objToStrings) ? objToStrings as string[] ?? def : def;
        }

        /// <summary>
        /// Only a boxed bool counts; anything else, such as the string "true", falls back to def.
        /// </summary>
        protected bool GetBool(string argument, bool def = false) {
            return incident.Arguments.TryGetValue(argument, out var objToBool) ? objToBool is bool b ? b : def : def;
        }

        /// <summary>
        /// Only a boxed int counts; a stored float or long returns def.
        /// </summary>
        protected int GetInt(string argument, int def = 0) {
            return incident.Arguments.TryGetValue(argument, out var objToInt) ? objToInt is int i ? i : def : def;
        }
        
        /// <summary>
        /// Never returns null: a missing key or a value of another type yields a new, empty
        /// GameResources, so callers can modify the result directly.
        /// </summary>
        protected GameResources GetResources(string argument) {
            return incident.Arguments.TryGetValue(argument, out var objectToResources) ? objectToResources as GameResources ?? new GameResources() : new GameResources();
        }

        public virtual void Serialize(IDictionary<string, object> arguments) { }

        public virtual void Deserialize(IDictionary<string, object> arguments) { }
        
        public virtual bool CanSpawn(IncidentSpawnerSpec spawner) => true;

        public virtual void Prepare() { }
        
        public virtual void Cancel(GameIncidentAnswer answer) { }

        public virtual void Break() { }

        public virtual void Begin(GameIncidentAnswer gameIncidentAnswer) { }

        public virtual void Tick() { }

        public virtual void End() { }

        public virtual void NewDay(int diffInMunutes) { }
        
        public virtual void ModifyTaxOfDay(GameResources currentTax) { }
        
        public virtual void ModifyCostOf(GameResources cost, StoryStationObject contextObject) { }
        
        public virtual void ModifyCostOf(GameResources cost, StoryStationBlock block, StoryStationBlockVariant blockVariant) { }
        
        public virtual void ModifyCostOfSession(GameResources cost, GameSpaceStation.StationObjectInfo objectInfo, GamePersonaVisit contextVisit) { }
        
        public virtual void ModifyInpectionReward(GameResources reward, GamePersonaVisit contextVisit) { }

        public virtual void ModifyUnlockedElements(ConcurrentHashSet<StoryElement> unlockedElements) { }
        
        public void ChooseAnswer(GameIncident incident, GameIncidentAnswer answer) {
        }

        public virtual bool IsBusy() {
            return false;
        }
    }
}
