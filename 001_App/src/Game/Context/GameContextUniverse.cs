/*
 * Condition on universe flags: Demo is checked against the story universe and Paused against the
 * universe's pause state, each only when set.
 */
using Common.DI;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextUniverse : IGameContextCondition
	{
		public bool? Paused;
		public bool? Demo;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			if (Demo != null && Demo != Deps.StoryUniverse.Apply(it => it.Demo, false))
				return false;

			if (Paused != null && Paused != Deps.Universe.Apply(it => it.IsPaused, false))
				return false;

			return true;
		}
	}
}
