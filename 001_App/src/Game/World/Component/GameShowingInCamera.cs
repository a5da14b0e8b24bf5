/*
 * A world component holding the Transform to show in the camera.
 */
using UnityEngine;

namespace App.Game.World.Component {
    public class GameShowingInCamera : IGameWorldComponent {
        public Transform Transform;
    }
}
