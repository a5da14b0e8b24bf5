namespace App.Game.World
{
    /// <summary>
    /// Marker for the data parts an entity of the game world is made of; systems find entities by
    /// the component types they hold.
    /// </summary>
    public interface IGameWorldComponent
    {
    }
}
