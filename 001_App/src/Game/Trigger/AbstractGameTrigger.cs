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
    /// Заготовка триггера
    /// </summary>
    public class AbstractGameTrigger : IGameTrigger
    {
        /// <summary>
        /// Выполняется что-то при запуске игры
        /// </summary>
        public virtual void Launch(GameUniverse universe)
        {
        }

        /// <summary>
        /// Выполняется каждый раунд игры
        /// </summary>
        public virtual void Tick(GameUniverse universe)
        {
        }

        /// <summary>
        /// Высыпаться = идти спать.
        /// </summary>
        public virtual void Sleep(int diffInMinutes)
        {
        }

        /// <summary>
        /// Выполнить, когда работа будет выполнена
        /// </summary>
        public virtual void DoneTask(GameTask task)
        {
        }

        /// <summary>
        /// Переход на экран.
        /// </summary>
        public virtual void NavigateToScreen(string screen, string previousScreen)
        {
        }

        /// <summary>
        /// Переход на экран.
        /// </summary>
        public virtual void NavigateToSubScreen(string subScreen)
        {
        }

        /// <summary>
        /// Нажатие на элемент.
        /// </summary>
        public virtual void UseUIElement(string code)
        {
        }

        /// <summary>
        /// Нажатие на элемент.
        /// </summary>
        public virtual void UseStoryElement(StoryElement element)
        {
        }

        /// <summary>
        /// Выбор объекта для постройки.
        /// </summary>
        public virtual void RequireBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
        }

        /// <summary>
        /// Начало строительства.
        /// </summary>
        public virtual void StartBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
        }

        /// <summary>
        /// Конец строительства.
        /// </summary>
        public virtual void EndBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo)
        {
        }

        /// <summary>
        /// Конец строительства.
        /// </summary>
        public virtual void StartBuildStationBlock(GameSpaceStation.StationBlockInfo blockInfo)
        {
        }

        /// <summary>
        /// Согласился на полёт.
        /// </summary>
        public virtual void AcceptFlight(GameFlight flight)
        {
        }

        /// <summary>
        /// Отказался от полёта.
        /// </summary>
        public virtual void RejectFlight(GameFlight flight)
        {
        }

        /// <summary>
        /// Алиен захотел видеть.
        /// </summary>
        public virtual void InspectVisit(GamePersonaVisit visit)
        {
        }

        /// <summary>
        /// Обрадовался визиту.
        /// </summary>
        public virtual void AcceptVisit(GamePersonaVisit visit)
        {
        }

        /// <summary>
        /// Определил, что визит является ошибкой.
        /// </summary>
        public virtual void RejectVisit(GamePersonaVisit visit)
        {
        }

        /// <summary>
        /// Открыл на какого-то чуждика вынос мозга.
        /// </summary>
        public virtual void StartVisitSession(GamePersonaVisit visit, GamePersonaTarget target)
        {
        }

        /// <summary>
        /// Какая-то технология стала доступной.
        /// </summary>
        public virtual void UnlockTech(Tech.GameTech tech)
        {
        }

        /// <summary>
        /// Отыграло другое взаимодействия в каюте.
        /// </summary>
        public virtual void TickInCabin(GamePersonaVisit currentVisit)
        {
        }
    }
}
