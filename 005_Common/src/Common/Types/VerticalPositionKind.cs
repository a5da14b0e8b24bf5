/*
 * Encodes vertical placement with top positive, bottom negative, and NONE outside that range.
 */
namespace Common.Types
{
    public enum VerticalPositionKind
    {
        TOP = 1,
        MIDDLE = 0,
        BOTTOM = -1,
        NONE = 2
    }
}
