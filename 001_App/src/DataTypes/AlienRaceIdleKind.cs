/*
 * Two enums: idle animation kinds with NONE at zero, and movement kinds with WALKING at zero.
 */
namespace App.DataTypes
{
    public enum AlienRaceIdleKind
    {
        NONE,

        BREATHING,
        HEAD_MOVING,

        MOVING,

        HEAD_FLYING
    }

    public enum AlienRaceMovementKind
    {
        WALKING,
        CREEPING,
        FLYING,
        FLOATING
    }
}
