/*
 * Holds what station build mode works on: an object to place, a block with a variant, or an
 * existing object to move. Each constructor fills one of these and leaves the others unset.
 */
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;

namespace App.Game
{
    public class GameSpaceStationBuildState
    {
        public StoryStationObject BuildObject { get; private set; }
        public StoryStationBlock BuildBlock { get; private set; }
        public int BuildBlockVariant { get; private set; }

        /// <summary>
        /// Only this property has a public setter, so the object to move can be set or cleared
        /// after construction in any mode.
        /// </summary>
        public GameSpaceStation.StationObjectInfo MoveObject { get; set; }

        public GameSpaceStationBuildState(StoryStationObject stationObject)
        {
            this.BuildObject = stationObject;
        }

        public GameSpaceStationBuildState(StoryStationBlock buildBlock, int buildBlockVariant = 0)
        {
            this.BuildBlock = buildBlock;
            this.BuildBlockVariant = buildBlockVariant;
        }

        public GameSpaceStationBuildState(GameSpaceStation.StationObjectInfo moveObject)
        {
            this.MoveObject = moveObject;
        }
    }
}
