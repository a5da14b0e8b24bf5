/*
 * Callback applied to each world component together with its entity; returns a bool and is
 * contravariant in T.
 */
namespace App.Game.World
{
    public delegate bool EachComponentCallback<in T>(T component, GameWorldEntity entity) where T : IGameWorldComponent;
}
