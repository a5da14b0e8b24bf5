/*
 * Six small interfaces a mini object view can implement separately: rendering a
 * StoryStationObject, starting and ending a session with a visit, and refreshing, ticking or
 * time-scaling a given StationObjectInfo. Because each is separate, a view can implement any
 * subset of them.
 */
using App.DataTypes.Story.StationObject;

namespace App.View
{
    public interface IMiniObjectView
    {
        void Render(StoryStationObject objectType);
    }

    public interface IMiniObjectViewEndSession
    {
        void EndSession(App.Game.GameSpaceStation.StationObjectInfo objectInfo, App.Game.GamePersonaVisit visit);
    }

    public interface IMiniObjectViewRefreshable
    {
        void Refresh(App.Game.GameSpaceStation.StationObjectInfo objectInfo);
    }

    public interface IMiniObjectViewStartSession
    {
        void StartSession(App.Game.GameSpaceStation.StationObjectInfo objectInfo, App.Game.GamePersonaVisit visit);
    }

    public interface IMiniObjectViewTickable
    {
        void Tick(App.Game.GameSpaceStation.StationObjectInfo objectInfo);
    }

    public interface IMiniObjectViewTimeScaled
    {
        /// <summary>
        /// The time scale comes first and the object info second, unlike the other methods here.
        /// </summary>
        void SetTimeScale(float timeScale, App.Game.GameSpaceStation.StationObjectInfo objectInfo);
    }
}
