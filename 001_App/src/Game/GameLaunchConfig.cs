/*
 * Holds an optional action that Apply runs; with no action set, Apply does nothing.
 */
using App.Game.Act;
using System;

namespace App.Game
{
    [Serializable]
    public class GameLaunchConfig
    {
        public GameAction Action { get; set; }

        public void Apply() {
            Action?.DoAction();
        }
    }
}
