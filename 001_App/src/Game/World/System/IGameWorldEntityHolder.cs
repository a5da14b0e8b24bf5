/*
 * Exposes the GameWorldEntity that an object holds.
 */
namespace App.Game.World.System
{
    public interface IGameWorldEntityHolder
    {
        GameWorldEntity WorldEntity { get; }
    }
}
