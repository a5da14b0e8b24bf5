/*
 * Radio request states: idle, ringing, connected, disconnected.
 */
using App.Game;
using App.Game.Flight;
using App.Game.Radio;

namespace App.View
{
    public enum RadioRequestState
    {
        IDLE,
        RING,
        CONNECTED,
        DISCONNECTED
    }
}
