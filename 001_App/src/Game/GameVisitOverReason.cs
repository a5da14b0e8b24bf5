/*
 * Why a visit ended; PATIENCE_OVER is zero and UNKNOWN comes last.
 */
namespace App.Game
{
    public enum GameVisitOverReason
    {
        PATIENCE_OVER,
        KICK,
        ABSORBED,
        INVALID_DOCUMENTS,
        ESCAPE,
        DEATH,
        UNKNOWN
    }
}
