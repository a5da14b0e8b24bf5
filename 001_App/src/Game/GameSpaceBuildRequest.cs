/*
 * Describes one station block build: the block and variant, the existing block and direction to
 * join, and the atOnce and noFee flags. Cancel can only set the cancel flag, never clear it.
 */
using App.DataTypes.Story;

namespace App.Game
{
    public class GameSpaceBuildRequest
    {
        public StoryStationBlock block;
        public int variant;

        public GameSpaceStation.StationBlockInfo joinToBlock;
        public GameSpaceStation.StationBlockJoinToDirection direction;

        public bool atOnce;
        public bool noFee;

        bool _canceled;
        public bool IsCanceled => this._canceled;

        public void Cancel()
        {
            this._canceled = true;
        }
    }
}
