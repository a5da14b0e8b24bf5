/*
 * Grades a value from original, through similar, to fully fake.
 */
namespace Game
{
    public enum GameFakerValueKind
    {
        ORIGINAL,
        SIMILAR_ORIGINAL,
        VERY_SIMILAR_FAKE,
        SIMILAR_FAKE,
        FAKE
    }
}
