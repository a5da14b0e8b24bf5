/*
 * When spawning happens: unset, morning, evening, or every hour.
 */
namespace App.DataTypes
{
    public enum SpawnTime
    {
        NONE,
        MORNING,
        EVENING,
        EVERY_HOUR,
    }
}
