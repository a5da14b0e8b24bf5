/*
 * Task-manager condition that fails without a task manager, then checks the empty state and a
 * named done task, skipping each check whose field is null.
 */
namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextTask : IGameContextCondition
	{
		public bool? Empty;
		public string Done;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			if (!Deps.TaskManager.Exists) return false;
			if (Empty != null && Deps.TaskManager.Get.IsEmpty != Empty) return false;
			if (Done != null && !Deps.TaskManager.Get.IsTaskDone(Done))
				return false;

			return true;
		}
	}
}
