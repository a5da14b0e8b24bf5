/*
 * Condition on the migration visit statistics: it takes today's stats, or yesterday's when
 * Yesterday is true, picks the counter chosen by State, and compares it with Count by Compare.
 */
using Common.DI;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextVisitStats : IGameContextCondition
	{
	
		public GameContextCompareKind Compare;
		public GameContextVisitStatsState State;
		public bool? Yesterday;
		public int Count;

		public bool IsTrue(object source = null)
		{
			if (!Deps.Universe.Exists)
				return false;
			var stats = Deps.Universe.Get.Migration.TodayStats;
			// A null or false Yesterday both mean today; missing stats make the condition false.
			if (Yesterday == true)
				stats = Deps.Universe.Get.Migration.YesterdayStats;
			if (stats == null)
				return false;
			int result;
			// ALL and any State not listed use the total visit count.
			switch (State)
			{
				case GameContextVisitStatsState.ACCEPTED:
					result = stats.AcceptedVisitCount; break;
				case GameContextVisitStatsState.NEW:
					result = stats.NewVisitCount; break;
				case GameContextVisitStatsState.REJECTED:
					result = stats.RejectedVisitCount; break;
				case GameContextVisitStatsState.SLEEPING:
					result = stats.SleepingVisitCount; break;
				case GameContextVisitStatsState.OVER_PATIENCE:
					result = stats.LostOverPatienceVisitCount; break;
				case GameContextVisitStatsState.ALL:
				default:
					result = stats.VisitCount; break;
			}

			// LE means strictly less: with Count 3, a counter of 3 passes LE_EQ and GT_EQ but not
			// LE or GT.
			switch (Compare)
			{
				case GameContextCompareKind.EQ:
				default:
					return result == Count;
				case GameContextCompareKind.GT:
					return result > Count;
				case GameContextCompareKind.GT_EQ:
					return result >= Count;
				case GameContextCompareKind.LE:
					return result < Count;
				case GameContextCompareKind.LE_EQ:
					return result <= Count;
				case GameContextCompareKind.NOT_EQ:
					return result != Count;
			}
		}
	}
}
