/*
 * Fans each game event out to every registered trigger. Callers raise an event on this one object,
 * and each IGameTrigger method passes its arguments unchanged to all triggers stored under a
 * string uid. Because the manager itself implements IGameTrigger, it can be used wherever a single
 * trigger is expected. Triggers can be added and removed by uid at any time. DoneTask is the only
 * event that does work of its own before forwarding.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using App.Game.Flight;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Task;
using App.Game.Visit;
using App.Game.Visit.Support;
using Common.Ext;
using Cysharp.Threading.Tasks;

namespace App.Game.Trigger
{
    /// <summary>
    /// Триггеры на каждый шаг
    /// </summary>
    public class GameTriggerManager : IGameTrigger
    {
        /// <summary>
        /// Triggers are keyed by uid so that each one can later be removed with the same key. The
        /// concurrent dictionary tolerates AddTrigger or RemoveTrigger being called while
        /// EachTrigger is enumerating.
        /// </summary>
        private readonly IDictionary<string, IGameTrigger> triggers = new ConcurrentDictionary<string, IGameTrigger>();

        /// <summary>
        /// Registering a second trigger under an existing uid replaces the first rather than
        /// keeping both, so each uid maps to at most one trigger.
        /// </summary>
        public void AddTrigger(string uid, IGameTrigger trigger)
        {
            // If the manager were registered in itself, every forwarded call would re-enter the
            // same method and recurse without end, so this is refused up front.
            if (trigger == this) throw new System.ArgumentException("Trigger cannot be trigger manager", nameof(trigger));

            triggers[uid] = trigger;
        }

        public void RemoveTrigger(string uid)
        {
            // Removing an unknown uid does nothing, since the false result of Remove is ignored.
            triggers.Remove(uid);
        }

        /// <summary>
        /// This is the shared loop behind every event method. The iteration order of the concurrent
        /// dictionary is unspecified, so triggers must not depend on running before or after one
        /// another. An exception thrown by one trigger propagates, and the remaining triggers are
        /// not called for that event.
        /// </summary>
        private void EachTrigger(System.Action<IGameTrigger> each)
        {
            foreach (var trigger in triggers.Values) each.Invoke(trigger);
        }

        public void NavigateToScreen(string screen, string previousScreen)
        {
            EachTrigger(trigger => trigger.NavigateToScreen(screen, previousScreen));
        }

        public void NavigateToSubScreen(string subScreen)
        {
            EachTrigger(trigger => trigger.NavigateToSubScreen(subScreen));
        }

        public void UseUIElement(string code)
        {
            EachTrigger(trigger => trigger.UseUIElement(code));
        }

        public void UseStoryElement(StoryElement element)
        {
            EachTrigger(trigger => trigger.UseStoryElement(element));
        }

        /// <summary>
        /// Выбор объекта для постройки.
        /// </summary>
        public void RequireBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            EachTrigger(trigger => trigger.RequireBuildStationObject(objectInfo));
        }

        /// <summary>
        /// Начало строительства.
        /// </summary>
        public void StartBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            EachTrigger(trigger => trigger.StartBuildStationObject(objectInfo));
        }

        /// <summary>
        /// Конец строительства.
        /// </summary>
        public void EndBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
            EachTrigger(trigger => trigger.EndBuildStationObject(objectInfo));
        }

        /// <summary>
        /// Конец строительства.
        /// </summary>
        public void StartBuildStationBlock(GameSpaceStation.StationBlockInfo blockInfo)
        {
            EachTrigger(trigger => trigger.StartBuildStationBlock(blockInfo));
        }

        /// <summary>
        /// Согласился на полёт.
        /// </summary>
        public void AcceptFlight(GameFlight flight)
        {
            EachTrigger(trigger => trigger.AcceptFlight(flight));
        }

        /// <summary>
        /// Отказался от полёта.
        /// </summary>
        public void RejectFlight(GameFlight flight)
        {
            EachTrigger(trigger => trigger.RejectFlight(flight));
        }

        /// <summary>
        /// Обрадовался визиту.
        /// </summary>
        public void AcceptVisit(GamePersonaVisit visit)
        {
            EachTrigger(trigger => trigger.AcceptVisit(visit));
        }

        /// <summary>
        /// Определил, что визит является ошибкой.
        /// </summary>
        public void RejectVisit(GamePersonaVisit visit)
        {
            EachTrigger(trigger => trigger.RejectVisit(visit));
        }

        /// <summary>
        /// Открыл на какого-то чуждика вынос мозга.
        /// </summary>
        public void StartVisitSession(GamePersonaVisit visit, GamePersonaTarget target)
        {
            EachTrigger(trigger => trigger.StartVisitSession(visit, target));
        }

        /// <summary>
        /// Какая-то технология стала доступной.
        /// </summary>
        public void UnlockTech(Tech.GameTech tech)
        {
            EachTrigger(trigger => trigger.UnlockTech(tech));
        }

        /// <summary>
        /// Выполняется что-то при запуске игры
        /// </summary>
        public void Launch(GameUniverse universe)
        {
            EachTrigger(trigger => trigger.Launch(universe));
        }

        /// <summary>
        /// Выполняется каждый раунд игры
        /// </summary>
        public void Tick(GameUniverse universe)
        {
            // This runs once per game round, so every registered trigger's Tick runs once per
            // round; with no triggers registered it does nothing.
            EachTrigger(trigger => trigger.Tick(universe));
        }

        /// <summary>
        /// Высыпаться = идти спать.
        /// </summary>
        public void Sleep(int diffInMinutes)
        {
            EachTrigger(trigger => trigger.Sleep(diffInMinutes));
        }

        /// <summary>
        /// Выполнить, когда работа будет выполнена
        /// </summary>
        public void DoneTask(GameTask task)
        {
            // The task's own end action runs before any trigger hears of the completion, so
            // triggers see its effects. A task without an end action is simply forwarded.
            task.EndAction?.DoAction();
            EachTrigger(trigger => trigger.DoneTask(task));
        }

        /// <summary>
        /// Алиен захотел видеть.
        /// </summary>
        public void InspectVisit(GamePersonaVisit visit)
        {
            EachTrigger(trigger => trigger.InspectVisit(visit));
        }

        /// <summary>
        /// Отыграло другое взаимодействия в каюте.
        /// </summary>
        public void TickInCabin(GamePersonaVisit currentVisit)
        {
            EachTrigger(trigger => trigger.TickInCabin(currentVisit));
        }
    }
}
