/*
 * A world component holding a resource, an integer amount and a world position for a block-level
 * effect.
 */
using App.DataTypes.Story;
using UnityEngine;

namespace App.Game.World.Component {
    public class GameBlockLevelEffect : IGameWorldComponent {
        public StoryResource Resource;
        public int Value;
        public Vector3 Position;
    }
}
