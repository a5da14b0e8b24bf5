/*
 * Fills the taxes text once at Start, rendering as links the GameResources set as context of the
 * enclosing window template. Any other context, or a missing text, leaves it untouched.
 */
using App.BehaviourX;
using Common.DI;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;

namespace App.View.UX
{
    public class GameFinishDayView : AbstractComponent
    {
        [Autowired(AutowiredType.Ancestor)] private WindowContentTemplate template;
        [Member("Taxes")] private TMP_Text taxesView;
        
        private void Start()
        {
            var resources = template.Context as GameResources;

            if (resources != null && taxesView)
            {
                taxesView.text = RichTexts.Links(resources);
            }
        }
    }
}
