/*
 * A condition tested against an optional source object that defaults to null.
 */
namespace App.Game.Context
{
    public interface IGameContextCondition
    {
        bool IsTrue(object source = null);
    }
}
