/*
 * Resolves names in the "race" group to the link icon of the race that AlienRace.ByName finds, and
 * returns null when no race has that name.
 */
using App.DataTypes;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.GFX.IconPackSearchers {
    [CreateAssetMenu(menuName = "GFX/IconPackSearcher/RaceIconPackSearcher", fileName = "RaceIconPackSearcher")]
    public class RaceIconPackSearcher : AbstractIconPackSearcher {
        public override string Group => "race";

        public override Sprite Get(string nm) {
            var race = AlienRace.ByName(nm);
            return (race != null) ? race.GetLinkIcon() : null;
        }
    }
}
