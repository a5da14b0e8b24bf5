/*
 * Base for the scripts that drive a task's lifecycle. Begin moves a NEW task to STARTED and
 * registers the script as a trigger under the task's Uid. Subclasses override trigger hooks and
 * call Done, which marks the task DONE, updates the manager's completed set, reports to the
 * trigger manager and unregisters. Create and Code map scripts to and from the short type names
 * stored in saved data.
 */
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DataTypes.Task;
using App.Game.Flight;
using App.Game.Incident;
using App.Game.Support;
using App.Game.Tech;
using App.Game.Trigger;
using App.Game.Visit.Support;
using Common.DI;
using UnityEngine;

#nullable enable
namespace App.Game.Task.Scripts
{
    public abstract class AbstractTaskScript : AbstractGameTrigger
    {
        private const string BASE_NS = "App.Game.Task.Scripts";
        
        protected readonly GameTask task;

        /// <summary>
        /// Code is the type's full name with the scripts namespace prefix removed. For example,
        /// App.Game.Task.Scripts.SleepTaskScript gives SleepTaskScript, which Create turns back
        /// into the type.
        /// </summary>
        public string Code => GetType().FullName?.Replace(BASE_NS + ".", "") ?? throw new System.Exception("Unknown code, failed to get full name");
        
        public AbstractTaskScript(GameTask task)
        {
            this.task = task;
        }

        public void Begin()
        {
            if (task.State == GameTaskState.NEW)
            {
                task.State = GameTaskState.STARTED;
                Register();
            }
            else
            {
                throw new System.Exception($"Unable to begin task, its state {task.State} is invalid to do this");
            }
        }

        /// <summary>
        /// Only STARTED tasks are registered, so a loaded NEW task receives no hooks until Begin.
        /// </summary>
        public void Register()
        {
            if (task.State == GameTaskState.STARTED) Deps.TriggerManager.Get.AddTrigger(task.Uid, this);
        }

        public void Unregister()
        {
            Deps.TriggerManager.Get.RemoveTrigger(task.Uid);
        }

        /// <summary>
        /// Calling Done on a task that is not STARTED throws, so a second Done on the same task
        /// fails.
        /// </summary>
        public void Done()
        {
            if (task.State == GameTaskState.STARTED)
            {
                task.State = GameTaskState.DONE;
                Deps.TaskManager.OnExists(instance => instance.RefreshTask(task));
                
                Deps.TriggerManager.Get.DoneTask(task);
                Unregister();
            }
            else
            {
                throw new System.Exception($"Unable to done task, its state {task.State} is invalid to do this");
            }
        }

        public virtual void Serialize(Dictionary<string, object?> data)
        {
        }

        public virtual void Deserialize(Dictionary<string, object?> data)
        {
        }

        /// <summary>
        /// A null name gives a SimpleTaskScript. Otherwise the name is looked up in this namespace
        /// ignoring case, and a missing type throws; the type needs a constructor that takes the
        /// task.
        /// </summary>
        public static AbstractTaskScript? Create(string? name, GameTask context)
        {
            if (name == null) return new SimpleTaskScript(context);
            
            return (AbstractTaskScript) System.Activator.CreateInstance(System.Type.GetType($"{BASE_NS}.{name}", true, true)!, context)!;
        }

        /// <summary>
        /// Extra spawn check; the base allows every spawn.
        /// </summary>
        public virtual bool IsTrueCondition(TaskSpawnerSpec? spawner) => true;
    }
}
