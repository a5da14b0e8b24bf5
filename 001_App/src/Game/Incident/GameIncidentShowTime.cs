/*
 * When an incident shows: morning, evening, or every hour.
 */
namespace App.Game.Incident
{
    public enum GameIncidentShowTime
    {
        MORNING,
        EVENING,
        EVERY_HOUR,
    }
}
