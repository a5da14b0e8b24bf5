/*
 * Static registry exposing each known goal as a property whose name doubles as its lookup code.
 * Initialize walks every public property by reflection and fills it through FindGoal from the
 * story universe. It must therefore run after that dependency exists and its goals are registered;
 * otherwise each property becomes null and one error is logged per name. ReloadDomain nulls all
 * properties at subsystem registration, so goals from an earlier play session do not carry over.
 * RegisterGoal adds a goal to the story universe, where later FindGoal or Initialize calls can
 * find it.
 */
using App.DataTypes.Story;
using App.Game.Visit.Support;
using Common.Unity;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    public static class Goals
    {
        /// <summary>
        /// Property names must match goal codes exactly, because Initialize passes property.Name as
        /// the code. Renaming a property changes which goal it looks up.
        /// </summary>
        public static AbstractStationGoal IDLE { get; private set; }
        public static AbstractStationGoal WAIT { get; private set; }

        public static AbstractStationGoal WAIT_SEAT { get; private set; }

        public static AbstractStationGoal BUILD { get; private set; }
        public static AbstractStationGoal REPAIR { get; private set; }

        public static AbstractStationGoal DESTROY { get; private set; }
        public static AbstractStationGoal CLEAN { get; private set; }
        public static AbstractStationGoal CLEAN_TRASH_BIN { get; private set; }

        public static AbstractStationGoal LOAD { get; private set; }

        public static AbstractStationGoal CHARGE { get; private set; }

        public static AbstractStationGoal STORE { get; private set; }

        public static AbstractStationGoal INTERACT { get; private set; }
        public static AbstractStationGoal INTERACT_BUREAUCRACY { get; private set; }
        public static AbstractStationGoal AFTER_INTERACT_BUREAUCRACY { get; private set; }
        public static AbstractStationGoal INTERACT_NEAR { get; private set; }

        public static AbstractStationGoal SLEEP { get; private set; }

        public static AbstractStationGoal EXIT { get; private set; }
        public static AbstractStationGoal KICK_OUT { get; private set; }
        public static AbstractStationGoal EXIT_TO_DESTROY { get; private set; }

        public static AbstractStationGoal IDLE_WALK { get; private set; }

        public static AbstractStationGoal IDLE_SHORT_WALK { get; private set; }

        public static AbstractStationGoal IDLE_SEAT { get; private set; }

        public static AbstractStationGoal DETECT_GARBAGE { get; private set; }

        public static AbstractStationGoal BREAK_SESSION { get; private set; }

        public static AbstractStationGoal BREAK_SESSION_AFTER { get; private set; }

        public static AbstractStationGoal DIE { get; private set; }

        public static AbstractStationGoal HUNT_TO_EAT { get; private set; }
        public static AbstractStationGoal HUNT { get; private set; }
        public static AbstractStationGoal TRANSFORM { get; private set; }
        public static AbstractStationGoal TRANSFORM_END { get; private set; }
        public static AbstractStationGoal ALARM { get; private set; }
        public static AbstractStationGoal ALARM_CRIME { get; private set; }
        public static AbstractStationGoal ALARM_VIOLATOR_WAIT { get; private set; }
        public static AbstractStationGoal ALARM_KILL { get; private set; }
        public static AbstractStationGoal GO_TO_ISOLATION { get; private set; }
        public static AbstractStationGoal CALL_TO_BREAD { get; private set; }
        public static AbstractStationGoal BREAD { get; private set; }
        public static AbstractStationGoal BORN { get; private set; }
        public static AbstractStationGoal TALK { get; private set; }
        public static AbstractStationGoal WORK { get; private set; }
        public static AbstractStationGoal CALL_TO_TALK { get; private set; }
        public static AbstractStationGoal ESCAPE_FROM_BLOCK { get; private set; }
        public static AbstractStationGoal ESCAPE_FROM_LEVELED_BLOCK { get; private set; }
        public static AbstractStationGoal ESCAPE_FROM_STATION { get; private set; }
        public static AbstractStationGoal STRIKE_ON_STATION { get; private set; }
        public static AbstractStationGoal BURN { get; private set; }
        public static AbstractStationGoal DISABLE { get; private set; }

        public static AbstractStationGoal STEAL { get; private set; }

        public static AbstractStationGoal BREAK_DRONE { get; private set; }

        /// <summary>
        /// Runs at the earliest runtime-initialization stage, before Initialize can be called.
        /// SetValue reaches the private setters through reflection.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            // GetProperties returns only public properties, and every one here is static, so null
            // is passed as the target.
            foreach (var property in typeof(Goals).GetProperties())
            {
                property.SetValue(null, null);
            }
        }

        public static void Initialize()
        {
            // Each property is set even when FindGoal returns null, so a missing goal overwrites
            // any earlier value with null.
            foreach (var property in typeof(Goals).GetProperties())
            {
                var goal = FindGoal(property.Name);
                property.SetValue(null, goal);
            }
        }

        /// <summary>
        /// Returns null for a null code, for an absent story universe, or for an unknown code. Only
        /// the last two cases log an error.
        /// </summary>
        public static AbstractStationGoal FindGoal(string code)
        {
            if (code == null)
            {
                return null;
            }

            if (Deps.StoryUniverse.Try(out var storyUniverse))
            {
                var goal = storyUniverse.GetGoal(code);
                if (goal != null)
                {
                    return goal;
                }
            }

            Debug.LogError($"Cannot find goal with code = {code}");
            
            return null;
        }

        /// <summary>
        /// Does nothing when the story universe dependency is absent. Properties filled earlier by
        /// Initialize stay unchanged until Initialize runs again.
        /// </summary>
        public static void RegisterGoal(AbstractStationGoal goal)
        {
            if (Deps.StoryUniverse.Try(out var storyUniverse))
            {
                storyUniverse.Register(goal);
            }
        }
    }
}
