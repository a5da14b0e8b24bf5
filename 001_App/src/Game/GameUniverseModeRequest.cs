/*
 * A request to switch universe mode, with force and transition options and a callback for when it
 * finishes.
 */
using System;

namespace App.Game
{
    public struct GameUniverseModeRequest
    {
        public GameUniverseMode Mode;
        public bool Force;
        public Action OnFinished;
        public bool HalfTransition;
        public bool WithoutTransition;
    }
}
