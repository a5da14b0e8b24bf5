/*
 * Screen anchor points for camera-linked objects: the centre, the corners and the edge midpoints.
 */
namespace View
{
    public enum LinkedToCameraAnchor
    {
        CENTER,
        TOP_LEFT,
        TOP_MIDDLE,
        TOP_RIGHT,
        RIGHT_MIDDLE,
        LEFT_MIDDLE,
        BOTTOM_LEFT,
        BOTTOM_MIDDLE,
        BOTTOM_RIGHT
    }
}
