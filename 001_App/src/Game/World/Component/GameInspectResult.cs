/*
 * A world component carrying an inspect operation, its value, progress and completion text and
 * icon, and a completion callback.
 */
using System;

namespace App.Game.World.Component {
    public class GameInspectResult : IGameWorldComponent {
        public GameInspectResultOperation Operation;
        public object Value;
        public string Text;
        public string CompleteText;
        public string CompleteIcon;
        public Action OnComplete;
    }
}
