/*
 * Concrete task scripts, each finishing its task from one trigger hook, some only when the event
 * matches a filter. Data-driven scripts read their target from the task's Data dictionary, and one
 * script also narrows when its task may spawn.
 */
using System;
using App.DataTypes.Story;
using App.DataTypes.Task;
using App.Game.Flight;
using App.Game.Tech;
using App.Game.Trigger;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Task.Scripts
{
    public class AcceptOrRejectVisitTaskScript : AbstractTaskScript
    {
        public AcceptOrRejectVisitTaskScript(GameTask task) : base(task)
        {
        }

        /// <summary>
        /// Accepting or rejecting any visit both complete the task.
        /// </summary>
        public override void AcceptVisit(GamePersonaVisit visit)
        {
            Done();
        }

        public override void RejectVisit(GamePersonaVisit visit)
        {
            Done();
        }
    }
    
    public class SleepTaskScript : AbstractTaskScript
    {
        public SleepTaskScript(GameTask task) : base(task)
        {
        }

        /// <summary>
        /// Any sleep completes the task, whatever its length.
        /// </summary>
        public override void Sleep(int diffInMinutes)
        {
            Done();
        }
    }

    public class TryToAcceptFlightTaskScript : AbstractTaskScript
    {
        public TryToAcceptFlightTaskScript(GameTask task) : base(task)
        {
        }

        public override void AcceptFlight(GameFlight flight)
        {
            Done();
        }
    }

    public class TryToBuildAnyBlockTaskScript : AbstractTaskScript
    {
        public TryToBuildAnyBlockTaskScript(GameTask task) : base(task)
        {
        }

        /// <summary>
        /// Only SIMPLE blocks count; other kinds, such as lifts, leave the task running.
        /// </summary>
        public override void StartBuildStationBlock(GameSpaceStation.StationBlockInfo blockInfo)
        {
            if (blockInfo.Type.Kind == StoryStationBlockKind.SIMPLE)
            {
                Done();
            }
        }
    }
    
    public class TryToBuildAnyObjectTaskScript : AbstractTaskScript
    {
        public TryToBuildAnyObjectTaskScript(GameTask task) : base(task)
        {
        }

        public override void RequireBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Completes on the first build request for an object of any type.
            Done();
        }
    }

    public class TryToBuildHostelTaskScript : AbstractTaskScript
    {
        public TryToBuildHostelTaskScript(GameTask task) : base(task)
        {
        }

        public override void RequireBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            var name = objectInfo.Type.Name;

            // Matches names containing hostel in lower-case or capitalised form only; other
            // casings do not count.
            if (name.Contains("hostel") || name.Contains("Hostel"))
            {
                Done();
            }
        }
    }

    public class TryToBuildLiftTaskScript : AbstractTaskScript
    {
        public TryToBuildLiftTaskScript(GameTask task) : base(task)
        {
        }

        public override void StartBuildStationBlock(GameSpaceStation.StationBlockInfo blockInfo)
        {
            if (blockInfo.Type.Kind == StoryStationBlockKind.LIFT)
            {
                Done();
            }
        }
    }
    
    public class TryToInspectTaskScript : AbstractTaskScript
    {
        public TryToInspectTaskScript(GameTask task) : base(task)
        {
        }

        public override bool IsTrueCondition(TaskSpawnerSpec? spawner)
        {
            // The task spawns only when Deps.Universe tests true, the current screen is named
            // space_station and some inspectable visit sits in a SIMPLE block.
            if (Deps.Universe)
            {
                if (!SingletonPerScene<App.Systems.Navigator>.Exists || SingletonPerScene<App.Systems.Navigator>.Current.CurrentScreen.Name != "space_station") return false;
                
                foreach (var visit in Deps.Universe.Get.Migration.Visits)
                {
                    if (visit.IsCanToInspect)
                    {
                        if (visit.StationBlock?.Type.Kind == StoryStationBlockKind.SIMPLE)
                            return true;
                    }
                }
            }

            return false;
        }

        public override void InspectVisit(GamePersonaVisit visit)
        {
            Done();
        }
    }

    public class UnlockTechTaskScript : AbstractTaskScript
    {
        public UnlockTechTaskScript(GameTask task) : base(task)
        {
        }

        public override void UnlockTech(GameTech tech)
        {
            // Tech holds one or more names separated by |, compared ignoring case; for example,
            // a|B completes on a tech named b. Without the key, any unlocked tech completes the
            // task.
            if (task.Data.ContainsKey("Tech"))
            {
                var name = tech.Spec.GetName();
                foreach (string techName in ((string) task.Data["Tech"]).Split("|"))
                {
                    if (string.Equals(name, techName, StringComparison.OrdinalIgnoreCase))
                    {
                        Done();
                        return;
                    }
                }

                // A tech outside the list leaves the task running.
                return;
            }
            
            Done();
        }
    }
    
    public class UseUIElementTaskScript : AbstractTaskScript
    {
        public UseUIElementTaskScript(GameTask task) : base(task)
        {
        }
        
        public override void UseUIElement(string code)
        {
            // The task needs a code entry in Data, and the match ignores case; without that entry
            // the task never completes here.
            if (task.Data.TryGetValue("code", out var _code) && string.Equals((string) _code, code, StringComparison.OrdinalIgnoreCase))
            {
                Done();
            }
        }
    }
    
    public class WaitForVisitorSessionTaskScript : AbstractTaskScript
    {
        public WaitForVisitorSessionTaskScript(GameTask task) : base(task)
        {
        }

        public override void StartVisitSession(GamePersonaVisit visit, GamePersonaTarget target)
        {
            // Only a visitor's session in a SIMPLE block counts.
            if (visit.IsVisitor && visit.StationBlock != null && visit.StationBlock.Type.Kind == StoryStationBlockKind.SIMPLE)
            {
                Done();
            }
        }
    }
}
