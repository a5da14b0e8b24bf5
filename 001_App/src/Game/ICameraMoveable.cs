/*
 * Supplies a camera target position, typed only as object.
 */
namespace App.Game
{
    public interface ICameraMoveable
    {
        object GetPositionForCameraTarget();
    }
}
