/*
 * Flight states numbered by position, from NEW at 0 to WAITING_PLANET_SIZE at 10.
 */
namespace App.Game.Flight
{
    public enum GameFlightState
    {
        NEW,
        FLYING,
        ARRIVED,
        DEPARTING,
        CANCELED,
        DELETED,
        PLANNED,
        SKIPPED,
        LANDING,
        IDLE,
        WAITING_PLANET_SIZE
    }
}
