/*
 * Encodes horizontal placement as signed values, with left negative and right positive.
 */
namespace Common.Types
{
    public enum HorizontalPositionKind
    {
        LEFT = -1,
        CENTER = 0,
        RIGHT = 1,
    }
}
