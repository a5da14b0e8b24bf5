/*
 * Incident lifecycle: new, started, then CANCELED, BREAKED, ENDED or OUTDATE.
 */
namespace App.Game.Incident
{
    public enum GameIncidentState
    {
        NEW,
        STARTED,
        CANCELED,
        BREAKED,
        ENDED,
        OUTDATE
    }
}
