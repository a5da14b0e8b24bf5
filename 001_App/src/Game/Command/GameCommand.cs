/*
 * Parameterless command delegates, one returning void and one returning a covariant T.
 */
namespace App.Game.Command
{
    public delegate void GameCommand();

    public delegate T GameCommandWithResult<out T>();
}
