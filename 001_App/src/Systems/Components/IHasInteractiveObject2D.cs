/*
 * Exposes an object's InteractiveObject2D.
 */
namespace App.Systems.Components
{
    public interface IHasInteractiveObject2D
    {
        InteractiveObject2D GetInteractiveObject2D();
    }
}
