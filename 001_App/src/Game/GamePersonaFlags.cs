/*
 * Combinable bit flags; None is 0 and each other flag is a single bit.
 */
using System;

namespace App.Game
{
    [Flags]
    public enum GamePersonaFlags
    {
        None = 0,
        Freeze = 1 << 0,
        Dusting = 1 << 1,
        Unlocated = 1 << 2,
        InsideBlock = 1 << 3,
    }
}
