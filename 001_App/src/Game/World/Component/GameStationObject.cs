/*
 * A world component wrapping a station object's info, which is supplied through the constructor.
 */
namespace App.Game.World.Component {
    public class GameStationObject : IGameWorldComponent {
        public GameSpaceStation.StationObjectInfo Info;

        public GameStationObject(GameSpaceStation.StationObjectInfo info) {
            Info = info;
        }
    }
}
