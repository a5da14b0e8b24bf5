/*
 * A single-method action; the optional context argument defaults to null.
 */
namespace App.Game.Act
{
    public interface IGameAction
    {
        void DoAction(object context = null);
    }
}
