/*
 * Condition that holds only when a GameOnTVController can be resolved and its Skipped value equals
 * this Skipped field.
 */
using App.Systems;
using Common.DI;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextTV : IGameContextCondition
	{
		public bool? Skipped;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			if (Dependency.TryGet(out GameOnTVController controller))
			{
				if (controller.Skipped != Skipped)
					return false;
				return true;
			}
			return false;
		}
	}
}
