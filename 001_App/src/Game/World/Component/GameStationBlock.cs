/*
 * A world component wrapping a station block's info.
 */
namespace App.Game.World.Component {
    public class GameStationBlock : IGameWorldComponent {
        public GameSpaceStation.StationBlockInfo Info;
    }
}
