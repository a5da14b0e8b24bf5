/*
 * Stages of a persona visit; UNKNOWN is zero and PENDING comes last.
 */
namespace App.Game
{
    public enum GamePersonaVisitState
    {
        UNKNOWN,
        REQUEST,
        CHECKING,
        PREPARE_TO_STATION,
        ON_STATION,
        DONE,
        PENDING
    }
}
