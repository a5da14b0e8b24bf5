/*
 * Source of an eye's seed: its own, the main one, or random.
 */
namespace DataTypes
{
    public enum AlienRaceEyeSeed
    {
        OWN,
        MAIN,
        RANDOM
    }
}
