/*
 * Filter for a visit passed as source. It can exclude characters, require one of the guest types
 * of the race's species, require or exclude races, and require or exclude having any of the listed
 * traits.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Trait;

namespace App.Game.Context.Visit
{
	/// <summary>
	/// Посетители <see cref="GamePersona"/>
	/// </summary>
	[System.Serializable]
	public class GameVisitContext : IGameContextCondition
	{
		public AlienRace[] IncludeRaces;
		public AlienRace[] ExcludeRaces;
		public PersonaTrait[] IncludeTraits;
		public PersonaTrait[] ExcludeTraits;
		public StoryEvent.GuestType[] IncludeGuestTypes;
		public bool ExcludeCharacter;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			// Any source that is not a GamePersonaVisit, null included, passes without being
			// checked.
			if (source is GamePersonaVisit visit)
			{
				if (ExcludeCharacter && visit.IsCharacter)
					return false;

				var race = visit.Race;
				var guest = race.Species.Data.GuestTypes;
				// Null or empty filter arrays are skipped; the guest type check passes when at
				// least one listed type appears in the species data.
				if (IncludeGuestTypes != null && IncludeGuestTypes.Length > 0)
				{
					bool c = false;
					foreach (var g in IncludeGuestTypes)
					{
						if (guest.Contains(g))
						{
							c = true;
							break;
						}
					}
					if (!c)
						return false;
				}
				if (IncludeRaces is {Length: > 0} && !IncludeRaces.Contains(race))
					return false;

				if (ExcludeRaces is {Length: > 0} && ExcludeRaces.Contains(race))
					return false;
				if (IncludeTraits is { Length: > 0 } && !visit.Nature.HasOneOfTrait(IncludeTraits))
					return false;

				if (ExcludeTraits is { Length: > 0 } && visit.Nature.HasOneOfTrait(ExcludeTraits))
					return false;
			}

			return true;
		}
	}
}
