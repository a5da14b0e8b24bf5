/*
 * Script with no hooks of its own, used when a task names no script.
 */
namespace App.Game.Task.Scripts
{
    public class SimpleTaskScript : AbstractTaskScript
    {
        public SimpleTaskScript(GameTask task) : base(task)
        {
        }
    }
}
