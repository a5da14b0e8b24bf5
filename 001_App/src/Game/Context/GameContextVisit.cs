/*
 * Counts the visits in the universe's migration list that pass every set filter (race, guest type,
 * character, inspectability, work contract and its spec), then compares that count with Count by
 * Compare. Without a universe the condition is false.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Work;
using Common.DI;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextVisit : IGameContextCondition
	{
		public GameContextCompareKind Compare;
		public StoryCharacter Character;
		public System.Collections.Generic.List<AlienRace> Races;
		public System.Collections.Generic.List<StoryEvent.GuestType> GuestTypes;
		public System.Collections.Generic.List<WorkSpec> Works;
		public bool? WorkContract, CanToInspect;
		public int Count;

		public bool IsTrue(object source = null)
		{
			if (!Deps.Universe.Exists)
				return false;
			var result = Deps.Universe.Apply((GameUniverse instance) =>
			{
				return instance.Migration.Visits.Where(it =>
				{
					if (Races != null && !Races.Contains(it.Race))
						return false;
					if (GuestTypes != null && !GuestTypes.Any(it.Race.IsGuestType))
						return false;
					if (Character != null && Character != it.Character)
						return false;
					// A CanToInspect filter also drops every visit that is not a visitor, whether
					// the filter is true or false.
					if (CanToInspect != null && (it.IsCanToInspect != CanToInspect || !it.IsVisitor))
						return false;
					if (WorkContract != null && ((it.WorkContract != null) != WorkContract))
						return false;
					// Works needs a contract whose spec is in the list, so visits without a
					// contract never pass this filter.
					if (Works != null)
					{
						if (it.WorkContract == null ||
						    !Works.Contains(it.WorkContract.Spec))
							return false;
					}
					return true;
				}).Count();
			}, 0);
			// Kinds not listed here, NOT_EQ among them, fall back to equality; with Count 0 and
			// EQ, the condition is true when no visit matches.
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
			}
		}
	}
	
}
