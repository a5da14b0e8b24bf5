/*
 * Advances game time by AddHours and AddMinutes when the current date is set and a universe
 * exists.
 */
using System;
using Common.DI;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionTime : IGameAction
	{
		public int AddHours;
		public int AddMinutes;

		public void DoAction(object context = null)
		{
			if (GameDate.Now.IsNotEmpty())
			{
				Deps.Universe.GetOrDefault?.AddTimeForNow(AddHours, AddMinutes);
			}
		}
	}
}
