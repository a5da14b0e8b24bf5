/*
 * A world component describing a focus message. Time starts at 3, and OnClick is an optional
 * callback.
 */
using System;

namespace App.Game.World.Component {
    public class GameFocusMessage : IGameWorldComponent {
        public string Text;
        public bool Flashing;
        public string BeforeText;
        public float Time = 3;
        public bool PauseIgnored;
        public Action OnClick;
    }
}
