/*
 * Inspection result operations: none or documents checked.
 */
namespace App.Game.World.Component
{
    public enum GameInspectResultOperation
    {
        NONE,
        CHECKED_DOCUMENTS,
    }
}
