/*
 * Condition on the universe's current time. It fails without a universe, then compares the current
 * hour and minute with the fields by Compare, skipping each null field. Kinds not listed behave as
 * EQ.
 */
using App.Systems;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextTime : IGameContextCondition
	{

		public GameContextCompareKind Compare;
		public int? Hour;
		public int? Minute;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			if (!Deps.Universe.Exists)
				return false;
			var now = Deps.Universe.Apply(u => u.Now);
			switch (Compare)
			{
				case GameContextCompareKind.EQ:
				default:
				{
					if (Hour != null && now.Hour != Hour)
						return false;

					if (Minute != null && now.Minute != Minute)
						return false;

					break;
				}
				// Hour and minute are compared separately, not as one time of day: at 10:30 with
				// Hour 9 and Minute 45, GT fails because 30 is not above 45.
				case GameContextCompareKind.GT:
				{
					if (Hour != null && now.Hour <= Hour)
						return false;

					if (Minute != null && now.Minute <= Minute)
						return false;

					break;
				}
				case GameContextCompareKind.GT_EQ:
				{
					if (Hour != null && now.Hour < Hour)
						return false;

					if (Minute != null && now.Minute < Minute)
						return false;

					break;
				}
				// LE is strict less-than; LE_EQ also accepts equality.
				case GameContextCompareKind.LE:
				{
					if (Hour != null && now.Hour >= Hour)
						return false;

					if (Minute != null && now.Minute >= Minute)
						return false;

					break;
				}
				case GameContextCompareKind.LE_EQ:
				{
					if (Hour != null && now.Hour > Hour)
						return false;

					if (Minute != null && now.Minute > Minute)
						return false;

					break;
				}
			}

			return true;
		}
	}
}
