/*
 * Link handlers whose signatures match TextLinkSystemHandler's UnityEvents. Trait links open the
 * trait in the encyclopedia, and trait and resource links fill a tooltip. Each method looks its id
 * up through Deps.StoryUniverse and does nothing when that dependency is unavailable, except
 * resource tooltips, which are disabled then.
 */
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common;
using Common.Unity.Ext;
using UnityEngine;
using Common.DI;
using Common.Types;
using Common.UX;

namespace App.Systems
{
    public class TextLinkHandlers : MonoBehaviour
    {
        public void TraitBrowse(string idType, string trait, string visitUid)
        {
            if (Deps.StoryUniverse)
            {
                // Apply's second argument is the fallback result. An unknown trait gives null, and
                // nothing opens.
                var personaTrait = Deps.StoryUniverse.Apply(instance => instance.GetTrait(trait), (PersonaTrait)null);
                if (personaTrait)
                {
                    App.Deps.Encyclopedia.Get.Navigate(personaTrait);
                }
            }
        }
        
        public void TraitApplyTooltip(Tooltip tooltip, string idType, string trait, string visitUid)
        {
            if (Deps.StoryUniverse)
            {
                var personaTrait = Deps.StoryUniverse.Apply(instance => instance.GetTrait(trait), (PersonaTrait)null);
                if (personaTrait)
                {
                    tooltip.Icon = null;
                    tooltip.Text = personaTrait.ToRichText();
                }
                else
                {
                    tooltip.Icon = null;
                    // An unknown trait shows a marker text naming the trait id and the link's
                    // third segment.
                    tooltip.Text = "(!!!) Unknown trait: " + trait + ", [" + visitUid + "]";
                }
            }
        }
        
        public void ResourceApplyTooltip(Tooltip tooltip, string idType, string idValue, string idAdditional)
        {
            if (Deps.StoryUniverse)
            {
                var resource = Deps.StoryUniverse.Apply(instance => instance.GetResource(idValue), (StoryResource)null);
                if (resource)
                {
                    // The optional third segment is formatted through the resource's
                    // ViewTextFormat and appended in bold after the title. A blank or missing
                    // segment leaves just the title.
                    tooltip.Text =
                        resource.Title +
                        (string.IsNullOrWhiteSpace(idAdditional) ? "" : " <b>" + L18N.T(resource.ViewTextFormat, idAdditional) + "</b>");

                    // For level resources the third segment must parse as an integer, or int.Parse
                    // throws. The level title is added on a new line in cyan.
                    if (resource.IsAsLevel && !string.IsNullOrWhiteSpace(idAdditional))
                    {
                        var level = resource.GetLevel(int.Parse(idAdditional));
                        tooltip.Text += "\n" + RichTexts.Colored(level.Title, Color.cyan);
                    }

                    tooltip.Icon = resource.ViewUiIcon;
                }
                else
                {
                    tooltip.Icon = null;
                    tooltip.Text = "(!!!) Unknown resource: " + idValue + ", [" + idAdditional + "]";
                }
            }
            else
            {
                // Without a story universe the tooltip component is switched off.
                tooltip.enabled = false;
            }
        }
    }
}
