/*
 * Fills a visit summary once at Start from the GamePersonaVisit set as context of the enclosing
 * window template. It shows the photo, full name, a filtered resource list and the public traits.
 * Each view is optional and skipped when unset.
 */
using System.Linq;
using App.BehaviourX;
using App.Game;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.UX
{
    public class GameVisitOverView : AbstractComponent
    {
        [Autowired(AutowiredType.Ancestor)] private WindowContentTemplate template;
        [Member("Preview.Source")] private Image photo;
        [Member("Name")] private TMP_Text nameView;
        [Member("ResourcesView")] private GameResourcesView resourcesView;
        [Member("TraitPane")] private Transform traitPane;
        [Member("TraitPane.Traits")] private TMP_Text traitsView;
        
        private void Start()
        {
            var visit = template.Context as GamePersonaVisit;
            // Any other context leaves every view as designed.
            if (visit == null) return;
            
            if (photo)
            {
                photo.sprite = visit.Result.SelfPhoto.Get;
                // Resizes the image to the sprite's own pixel size.
                photo.SetNativeSize();
            }

            if (resourcesView)
            {
                // Keeps only resources that are neither unnecessary nor hidden from view and whose
                // value factor is below 0.3.
                resourcesView.Resources = visit.Resources.Filtered(resource => !resource.Type.Unnecessary && !resource.Type.ViewHidden && visit.Resources.GetValueFactor(resource) < 0.3f);
                resourcesView.Render(false);
            }

            if (nameView)
            {
                nameView.text = visit.FullName;
            }

            if (traitPane)
            {
                // The trait pane shows only when the visit has at least one public trait.
                traitPane.gameObject.SetActive(visit.Nature.PublicTraits.Any());
            }

            if (traitsView)
            {
                traitsView.text = RichTexts.Links(visit.Nature.PublicTraits);
            }
        }
    }
}
