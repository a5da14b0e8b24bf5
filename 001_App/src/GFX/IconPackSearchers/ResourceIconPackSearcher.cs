/*
 * Maps names in the "resource" group to the link icon of the story resource that
 * StoryResource.ByName finds. A name that matches no resource gives null, so callers must handle a
 * missing sprite.
 */
using App.DataTypes;
using App.DataTypes.Story;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.GFX.IconPackSearchers {
    [CreateAssetMenu(menuName = "GFX/IconPackSearcher/ResourceIconPackSearcher", fileName = "ResourceIconPackSearcher")]
    public class ResourceIconPackSearcher : AbstractIconPackSearcher {
        public override string Group => "resource";

        public override Sprite Get(string nm) {
            var resource = StoryResource.ByName(nm);

            return (resource == null) ? null : resource.GetLinkIcon();
        }
    }
}
