/*
 * Channels an incident can show through, plus HIDDEN and ANY.
 */
namespace App.Game.Incident
{
    public enum GameIncidentShowType
    {
        HIDDEN,
        TV_NEWS,
        NOTIFICATION,
        RADIO_SIGNAL,
        STORYTELLER_MESSAGE,
        ANY
    }
}
