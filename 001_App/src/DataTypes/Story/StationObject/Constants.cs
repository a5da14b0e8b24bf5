using UnityEngine;

namespace App.DataTypes.Story.StationObject
{
    public static class Constants
    {
        /// <summary>
        /// Pixels of one cell of a station block's view grid (16 pixels make a unit).
        /// </summary>
        public static readonly Vector2Int VIEW_CELL_SIZE = new Vector2Int(16, 16);

        /// <summary>
        /// Developer hot keys and the debug console's commands are on.
        /// </summary>
        public const bool CHEATS_ENABLED = true;
    }
}
