/*
 * Receives game events. Launch and Tick pass the universe, Sleep passes a span in minutes, and the
 * remaining callbacks each report one event: task completion, screen navigation, UI or story
 * element use, station building, flight and visit decisions, visit sessions, tech unlocks and
 * cabin ticks. None of the members has a default body, so every implementer must supply all of
 * them.
 */
using App.DataTypes.Story;
using App.Game.Flight;
using App.Game.Radar;
using App.Game.Station;
using App.Game.Visit.Support;
using App.Game.Tech;
using App.Game.Task;
using App.Systems;
using App.Game.Incident;
using App.Game.Radio;
using App.Game.Rating;
using DataTypes.Generator;
using Game;

namespace App.Game.Trigger
{
    public interface IGameTrigger
    {
        void Launch(GameUniverse universe);

        void Tick(GameUniverse universe);

        void Sleep(int diffInMinutes);

        void DoneTask(GameTask task);

        /// <summary>
        /// Receives both the screen being entered and the screen left behind.
        /// </summary>
        void NavigateToScreen(string screen, string previousScreen);

        void NavigateToSubScreen(string subScreen);

        void UseUIElement(string code);

        void UseStoryElement(StoryElement element);

        /// <summary>
        /// Station objects get require, start and end callbacks, while station blocks get only a
        /// start callback.
        /// </summary>
        void RequireBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo);

        void StartBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo);

        void EndBuildStationObject(GameSpaceStation.StationObjectInfo objectInfo);

        void StartBuildStationBlock(GameSpaceStation.StationBlockInfo blockInfo);

        void AcceptFlight(GameFlight flight);

        void RejectFlight(GameFlight flight);

        void InspectVisit(GamePersonaVisit visit);
        
        void AcceptVisit(GamePersonaVisit visit);

        void RejectVisit(GamePersonaVisit visit);

        void StartVisitSession(GamePersonaVisit visit, GamePersonaTarget target);

        void UnlockTech(GameTech tech);

        void TickInCabin(GamePersonaVisit currentVisit);
    }
}
