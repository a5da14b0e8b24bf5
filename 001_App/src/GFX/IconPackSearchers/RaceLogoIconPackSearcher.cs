/*
 * Resolves names in the "race-logo" group to the Logo sprite of the race that AlienRace.ByName
 * finds, and returns null when no race matches.
 */
using App.DataTypes;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.GFX.IconPackSearchers {
    [CreateAssetMenu(menuName = "GFX/IconPackSearcher/RaceLogoIconPackSearcher", fileName = "RaceLogoIconPackSearcher")]
    public class RaceLogoIconPackSearcher : AbstractIconPackSearcher {
        public override string Group => "race-logo";

        public override Sprite Get(string nm) {
            var race = AlienRace.ByName(nm);

            return (race != null) ? race.Logo : null;
        }
    }
}
