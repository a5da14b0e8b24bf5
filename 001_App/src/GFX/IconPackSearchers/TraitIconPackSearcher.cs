/*
 * Maps names in the "trait" group to the link icon of the persona trait that PersonaTrait.ByName
 * finds, or to null when no trait matches.
 */
using App.DataTypes;
using App.DataTypes.Trait;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.GFX.IconPackSearchers {
    [CreateAssetMenu(menuName = "GFX/IconPackSearcher/TraitIconPackSearcher", fileName = "TraitIconPackSearcher")]
    public class TraitIconPackSearcher : AbstractIconPackSearcher {
        public override string Group => "trait";

        public override Sprite Get(string nm) {
            var race = PersonaTrait.ByName(nm);

            return (race != null) ? race.GetLinkIcon() : null;
        }
    }
}
