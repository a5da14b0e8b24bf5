/*
 * Conditions for choosing a mini head variant; NONE is the zero default.
 */
namespace DataTypes
{
    public enum AlienRaceMiniHeadVariantCondition
    {
        NONE,
        FEMALE_LEVEL,
        HEADS,
        EYE_PATTERNS,
        EYES,
        RANDOM,
        EARS,
        HAIRS,
        COSTUME,
    }
}
