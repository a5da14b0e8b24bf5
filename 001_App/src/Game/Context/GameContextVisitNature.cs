/*
 * Condition on one visit's race and traits. The visit is the source when that is a
 * GamePersonaVisit and otherwise the protagonist's visit; when there is neither, the condition
 * fails.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Trait;
using Common.DI;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextVisitNature : IGameContextCondition
	{
		public AlienRace Race;
		public System.Collections.Generic.List<AlienRace> OneOfRaces;
		public System.Collections.Generic.List<PersonaTrait> AllTraits;
		public System.Collections.Generic.List<PersonaTrait> OneOfTraits;

		public bool IsTrue(object source = null)
		{
			var visit = source as GamePersonaVisit ??
			            Deps.Protagonist.Apply(it => it.Visit);
			if (visit == null)
				return false;

			if (Race != null && visit.Race != Race)
				return false;

			// Empty lists are skipped like null ones; a non-empty OneOfRaces needs the visit's
			// race to equal at least one entry.
			if (OneOfRaces != null && OneOfRaces.Count > 0 &&
			    OneOfRaces.All(race => visit.Race != race))
			{
				return false;
			}

			if (AllTraits != null &&
			    AllTraits.Count > 0 && !AllTraits.All(trait => visit.Nature.HasTrait(trait)))
			{
				return false;
			}

			if (OneOfTraits != null &&
			    OneOfTraits.Count > 0 && !OneOfTraits.Any(trait => visit.Nature.HasTrait(trait)))
			{
				return false;
			}


			return true;
		}
	}
	
}
