/*
 * How conditions combine: all, any, or not all.
 */
namespace App.Game.Context
{
    public enum GameContextLogic
    {
        ALL,
        ANY,
        NOT_ALL,
    }
}
